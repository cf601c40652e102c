/*
 * Turns a bound list of WPF validation errors into a coloured brush for one-way display. Any
 * plain-string error content gives red. Otherwise the highest ValidationErrorModel severity picks
 * grey, amber or red, and an empty or missing list gives null.
 */
using ConfigMgrPortalInstaller.Validation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ConfigMgrPortalInstaller.Converters
{
  public class ValidationErrorsToBrushConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var errorList = value as IList<ValidationError>;

      // A value that is not an IList of ValidationError, or a list with no entries, skips straight
      // to the final null.
      if (errorList != null && errorList.Count > 0)
      {
        // String content wins over models: a list holding one string and one Warning model still
        // comes back red.
        var any = errorList.Select(e => e.ErrorContent).OfType<string>().Any();
        if (any)
        {
          // Plain text errors are shown as errors
          return new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
        }

        // Find maximum severity here; with no validation model among the errors it is null.
        var severity = errorList.Select(e => e.ErrorContent).OfType<ValidationErrorModel>().Select(e => (ValidationErrorModel.ErrorSeverity?)e.Severity).Max();


        // Null and severities outside these three cases fall through to null.
        switch (severity)
        {
          // Max compares the nullable enum by its underlying numeric value, skipping nulls, so the
          // case taken is the severity with the highest value present.
          case ValidationErrorModel.ErrorSeverity.Validating:
            return new SolidColorBrush(Color.FromArgb(255, 180, 180, 180));
          case ValidationErrorModel.ErrorSeverity.Warning:
            return new SolidColorBrush(Color.FromArgb(255, 255, 200, 0));

          case ValidationErrorModel.ErrorSeverity.Error:
            return new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));


        }
      }


      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only one-way bindings are supported; binding this converter two-way makes any write-back
      // throw here.
      throw new NotSupportedException();

    }
  }
}
