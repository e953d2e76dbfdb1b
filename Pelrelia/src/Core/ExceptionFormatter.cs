/*
 * Flattens an exception chain into text: one Type: Message line per exception, outermost first,
 * then only the innermost stack trace, all joined by --- inner --- markers.
 */
using System;
using System.Collections.Generic;

namespace Pelrelia.Core;

internal static class ExceptionFormatter
{
    public static string Format(Exception ex)
    {
        var lines = new List<string>();
        var current = ex;
        var innermost = ex;
        while (current is not null)
        {
            lines.Add($"{current.GetType().Name}: {current.Message}");
            innermost = current;
            current = current.InnerException;
        }

        var stack = innermost?.StackTrace;
        if (!string.IsNullOrEmpty(stack))
        {
            lines.Add(stack);
        }

        return string.Join(Environment.NewLine + "--- inner ---" + Environment.NewLine, lines);
    }
}
