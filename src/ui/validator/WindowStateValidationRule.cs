/*
 * Marks a minimized WindowState as invalid and accepts every other state. The value is cast
 * directly, so it must be a WindowState.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace jp.torlatix.ui.validator
{
  public class WindowStateValidationRule : ValidationRule
  {
    public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
    {
      var state = (WindowState)value;
      if (state == WindowState.Minimized)
      {
        return new ValidationResult(false, "WindowStateが最小化状態です。");
      }
      return new ValidationResult(true, null);
    }
  }
}
