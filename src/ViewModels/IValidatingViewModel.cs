/*
 * Extends INotifyDataErrorInfo with one property that exposes the errors as ValidationErrorModel
 * items.
 */
using ConfigMgrPortalInstaller.Validation;
using System.Collections.Generic;

namespace ConfigMgrPortalInstaller.ViewModels
{
    public interface IValidatingViewModel : System.ComponentModel.INotifyDataErrorInfo
    {
        IEnumerable<ValidationErrorModel> AllErrors { get; }
    }
}
