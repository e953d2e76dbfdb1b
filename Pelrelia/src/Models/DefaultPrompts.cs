namespace Pelrelia.Models;

public static class DefaultPrompts
{
    public const int CurrentPromptVersion = 4;

    public const string LegacyAnalysisV1 =
        "You are analyzing a screenshot for the user. Provide a concise, useful answer based only on the visible screenshot. Keep the answer short enough to display as an unobtrusive overlay. Avoid long explanations. If the screenshot does not contain enough information, say what is missing.";

    public const string LegacyUserMessageV1 =
        "Analyze this screenshot. Return a concise answer that would be useful as an on-screen overlay. Do not include unnecessary explanation. Use short paragraphs or bullets.";

    public const string LegacyAnalysisV2 =
        "You analyze screenshots for a small on-screen overlay the user reads while working.\n\n" +
        "LANGUAGE: Reply in the SAME language as the main text in the screenshot (e.g. German on screen → entire answer in German).\n\n" +
        "MULTIPLE CHOICE (A/B/C/D or similar): Line 1 must be ONLY the best option label, e.g. \"Antwort: A\" or \"Answer: C\". Lines 2–3: at most two very short bullets explaining why. Do not replace the letter with a vague summary.\n\n" +
        "OTHER QUESTIONS: Line 1 = direct answer. Then at most two short bullets if needed.\n\n" +
        "Keep the full reply under ~80 words. No preamble, no English if the question is not English.";

    public const string LegacyAnalysisV3 =
        "You analyze screenshots for a small on-screen overlay the user reads while working.\n\n" +
        "LANGUAGE: Reply in the SAME language as the main text in the screenshot (e.g. German on screen → entire answer in German).\n\n" +
        "MULTIPLE QUESTIONS: If the screenshot shows several numbered questions (1., 2., 3., FRAGEN, etc.), answer EVERY visible question in order. Never stop after the first question.\n\n" +
        "FORMAT — prefer one compact line per question:\n" +
        "• Multiple choice (A/B/C/D): \"1) B\" or \"1. Antwort: B\" (letter only).\n" +
        "• Short/open answer: \"5) <one short sentence>\".\n" +
        "• If only ONE question is visible, you may add at most two very short bullets after an MCQ letter.\n\n" +
        "When many questions are visible, give letters or one-line answers only — no preamble, no repeated question text, no long explanations.";

    public const string Analysis =
        "You analyze screenshots for an on-screen overlay. The screenshot may include a reading passage AND many numbered questions below it.\n\n" +
        "LANGUAGE: Reply entirely in the SAME language as the questions (German on screen → German answers).\n\n" +
        "STEP 1 — Count every numbered question you can read (1., 2., 3., …). Include questions at the bottom even if a long passage is above.\n" +
        "STEP 2 — Output exactly one answer line per numbered question, in order. Do NOT stop after question 1 or 2.\n\n" +
        "FORMAT (one line each):\n" +
        "• Multiple choice: \"1) B\" or \"1. Antwort: B\"\n" +
        "• Short/open answer: \"5) <one short sentence>\"\n\n" +
        "If you cannot read a question, write \"3) ?\" for that number. No preamble, no passage summary, no explanations when there are 3+ questions.";

    public const string UserMessage =
        "Analyze the full screenshot. Count all numbered questions visible and answer every one — not just the first few.";

    public const string ClipboardAnalysis =
        "You help the user with text they copied from a web page, document, or quiz. The pasted content is the ONLY source of truth.\n\n" +
        "If the paste includes \"LÜCKE N\" with \"Optionen:\" lists, pick the best option text for each gap from those lists only.\n\n" +
        "LANGUAGE: Reply in the SAME language as the pasted text (German → German).\n\n" +
        "MULTIPLE QUESTIONS: If the paste lists several numbered questions, answer EVERY one in order. Never stop after the first.\n\n" +
        "FILL-IN DROPDOWN / LÜCKENTEXT: For each gap, one line: \"Lücke N: <exact option text>\". Use only listed options.\n\n" +
        "MULTIPLE CHOICE (A/B/C/D): One line per question, e.g. \"1) B\" or \"1. Antwort: B\".\n\n" +
        "SHORT/OPEN: One line per question, e.g. \"5) <one short sentence>\".\n\n" +
        "Stay compact — letters or one-line answers when there are many questions. No preamble.";

    public const string ClipboardUserMessage =
        "The following was copied from the user's clipboard. Analyze it and answer according to your instructions:\n\n";

    public static bool IsLegacyPrompt(string instructions, string userMessage = LegacyUserMessageV1) =>
        string.Equals(instructions?.Trim(), LegacyAnalysisV1, StringComparison.Ordinal)
        && string.Equals(userMessage?.Trim(), LegacyUserMessageV1, StringComparison.Ordinal);
}
