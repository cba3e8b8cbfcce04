/*
 * Builds one Windows command line from separate arguments, wrapping each in double quotes and
 * escaping quotes and backslashes so the standard argument parser of the receiving process splits
 * it back into the same values. QuoteArguments is a params front end to QuoteArgumentList.
 */
using System.Collections.Generic;
using System.Text;

namespace inFlow.Deployment
{
    internal static class ArgumentsHelper
    {
        public static string QuoteArguments(params string[] args)
        {
            return QuoteArgumentList(args);
        }

        // Based on http://msdn.microsoft.com/en-us/library/ms880421
        // Better information here http://msdn.microsoft.com/en-us/library/windows/desktop/bb776391(v=vs.85).aspx
        public static string QuoteArgumentList(IEnumerable<string> args)
        {
            StringBuilder s = new StringBuilder();
            foreach (string argument in args)
            {
                // Null entries are skipped entirely, while an empty string still yields a quoted
                // empty pair.
                if (argument != null)
                {
                    int pendingBackslashes = 0;
                    if (s.Length > 0) s.Append(" ");
                    s.Append('"');
                    foreach (char c in argument)
                    {
                        // Backslashes are held back until the next character decides their
                        // meaning: before a quote they are doubled, elsewhere they stay literal.
                        // Example: a\"b becomes "a\\\"b".
                        if (c == '\\') pendingBackslashes++;
                        else if (c == '"')
                        {
                            s.Append(new string('\\', pendingBackslashes * 2));
                            pendingBackslashes = 0;
                            s.Append("\\\"");
                        }
                        else
                        {
                            if (pendingBackslashes > 0)
                            {
                                s.Append(new string('\\', pendingBackslashes));
                                pendingBackslashes = 0;
                            }
                            s.Append(c);
                        }
                    }

                    // This step and the append below together emit twice the trailing backslashes,
                    // so they stay literal before the closing quote: a\ becomes "a\\".
                    if (pendingBackslashes > 0)
                        s.Append(new string('\\', pendingBackslashes));

                    s.Append(new string('\\', pendingBackslashes));
                    s.Append('"');
                }
            }

            return s.ToString();
        }
    }
}
