/*
 * Turns a VRA result into a display value chosen by the binding's target type: a frozen brush
 * colour, a border thickness, or a one-character symbol. A logging cell's ResultPoint is accepted
 * too and reduced to its result first. Any other value, or a target type not handled, yields
 * DependencyProperty.UnsetValue. Conversion back is not supported.
 */
using Common.Interfaces.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Modules.VROAModule.ViewModels;

namespace Modules.VROAModule.Converters
{
    public class VRAResultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unwrapping first lets one converter serve bindings to either a result point or a
            // bare result.
            if (value is LoggingCellViewModel.ResultPoint resultPoint)
            {
                value = resultPoint.Result;
            }

            if (value is VRAResult)
            {
                if (targetType == typeof(Brush))
                {
                    Brush brush = null;

                    if (value is VRAResult result)
                    {
                        switch (result)
                        {
                            case VRAResult.NoResponse: brush = new SolidColorBrush(Colors.Blue); break;
                            case VRAResult.PossibleCue: brush = new SolidColorBrush(Colors.DarkSlateGray); break; // Cue
                            case VRAResult.SemiJustResponse: brush = new SolidColorBrush(Colors.DarkGreen); break; // Y
                            case VRAResult.JustResponse: brush = new SolidColorBrush(Colors.DarkRed); break; // X
                            case VRAResult.Break: brush = new SolidColorBrush(Colors.Navy); break; // ?
                            case VRAResult.None: brush = new SolidColorBrush(Colors.MediumOrchid); break;
                            case VRAResult.NoTrial: brush = new SolidColorBrush(Colors.Black); break; // Empty
                            default: brush = new SolidColorBrush(Colors.Black); break; // the traditional test's results
                        }
                    }

                    // Freezing makes the brush immutable. WPF then needs no change tracking for
                    // it, and the brush can be used from other threads.
                    brush.Freeze();

                    return brush;
                }
                else if (targetType == typeof(Thickness))
                {
                    // Only the listed results get a thickness: a right border of 0.5, or none for
                    // NoResponse. Pass, Fail and the other scores match no case, leave the if
                    // chain and return UnsetValue.
                    if (value is VRAResult result)
                    {
                        switch (result)
                        {
                            case VRAResult.PossibleCue:
                            case VRAResult.SemiJustResponse:
                            case VRAResult.JustResponse:
                            case VRAResult.Break:
                            case VRAResult.None:
                            case VRAResult.NoTrial:
                                return new Thickness(0, 0, 0.5, 0);

                            case VRAResult.NoResponse:
                                return new Thickness(0);
                        }
                    }
                }
                else if (targetType == typeof(string))
                {
                    if (value is VRAResult result)
                    {
                        switch (result)
                        {
                            case VRAResult.NoResponse: return "·";
                            case VRAResult.Pass: return "+";
                            case VRAResult.Fail: return "-";
                            case VRAResult.Inattentive: return "I";
                            case VRAResult.Useless: return "U";
                            case VRAResult.Puppet: return "P";
                            case VRAResult.PossibleCue: return "C";
                            case VRAResult.SemiJustResponse: return "Y";
                            case VRAResult.JustResponse: return "X";
                            case VRAResult.Break: return "?";
                            // None shows the same "P" as Puppet.
                            case VRAResult.None: return "P";
                            case VRAResult.NoTrial: return string.Empty;
                        }
                    }

                    // Reached by any result value not listed above, so the cell shows nothing.
                    return string.Empty;
                }
            }

            // UnsetValue tells the binding that no value was produced, so it uses its fallback.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
