/*
 * Checks whether the running Windows version matches a version expression read from manifest JSON,
 * with an error message for failures.
 */
using System;

namespace LightweightInstaller
{
    class OsVersionPreRequisite : IPrerequisite
    {
        Lazy<bool> _isFullFilled;

        public string ErrorMessage { get; set; }
        public string Expression { get; set; }

        public OsVersionPreRequisite()
        {
            // Evaluated once, on first read of IsFullFilled, so Expression must be set before
            // then; an exception from parsing or matching is reported as not fulfilled.
            _isFullFilled = new Lazy<bool>(() => WindowsOSVersion.ParsePredicate(Expression).Invoke(WindowsOSVersion.Get()));
        }

        public bool IsFullFilled
        {
            get
            {
                try
                {
                    return _isFullFilled.Value;
                }
                catch
                {
                    return false;
                }
            }
        }

        static public OsVersionPreRequisite FromJson(Windows.Data.Json.JsonObject jobj)
        {
            var errorMessage = jobj.GetNamedString("errorMessage", "OS version mismatch");
            // "expression" has no fallback, while "errorMessage" defaults to "OS version
            // mismatch".
            var expression = jobj.GetNamedString("expression");
            return new OsVersionPreRequisite
            {
                ErrorMessage = errorMessage,
                Expression = expression
            };
        }
    }
}
