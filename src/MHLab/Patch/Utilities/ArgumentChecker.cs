/*
 * Reports whether the first command-line argument that starts with parameter has the value
 * expectedValue after "parameter=", and returns false when no argument starts with parameter.
 */
using System;

namespace MHLab.Patch.Utilities
{
    public static class ArgumentChecker
    {
        public static bool IsLaunchedWithCorrectParameter(string parameter, string expectedValue)
        {
            var props = Environment.GetCommandLineArgs();

            foreach (var prop in props)
            {
                if (!prop.StartsWith(parameter))
                    continue;

                // For example, with parameter "-mode", the argument "-mode=full" leaves "full".
                var v = prop.Replace(parameter + "=", "");

                // Only the first matching argument decides the result; later ones are never
                // checked.
                return v == expectedValue;
            }

            return false;
        }
    }
}
