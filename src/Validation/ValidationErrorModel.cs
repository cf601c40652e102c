/*
 * Pairs a validation message with its severity: still validating, warning, or error.
 */
namespace ConfigMgrPortalInstaller.Validation
{
    public class ValidationErrorModel
    {
        public ErrorSeverity Severity { get; set; }
        public string Message { get; set; }

        public enum ErrorSeverity
        {
            Validating,
            Warning,
            Error
        }
    }
}
