/*
 * Picks a foreground brush for a WPF binding by comparing the bound nullable Videos value with the
 * Videos given as converter parameter: a match returns the selected-tab brush, anything else the
 * normal-tab brush, both looked up in a resource dictionary.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace Renrenex.InFlow.InstallerUI.Converters
{
    [ValueConversion(typeof(Videos?), typeof(Brush))]
    internal class VideosToForecolorConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            Videos? videos = (Videos?)value;
            // The parameter must be a Videos value; a missing or differently typed parameter makes
            // this cast throw.
            var checkvideos = (Videos)parameter;

            ResourceDictionary res;
            if (ViewModelBase.IsInDesignModeStatic) {//  Application.Current is null in designer view
                res = new ResourceDictionary { Source = new Uri("/inFlowBootstrapper;component/Styles/inFlowStyles.xaml", UriKind.Relative) };
            } else {
                res = Application.Current.Resources;
            }

            var selectedbrush = res["SelectedTabColorBrush"] as Brush;//  http://stackoverflow.com/questions/3100284/getting-value-of-wpf-application-resources
            var normalbrush = res["NormalTabColorBrush"] as Brush;

            // A null value never equals checkvideos, so it gets the normal brush.
            if (videos == checkvideos) {
                return selectedbrush;
            } else {
                return normalbrush;
            }
        }

        /// <summary>
        /// Converting back is not supported, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
