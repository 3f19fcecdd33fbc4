/*
 * Extends the Xamarin.Forms Entry with four bindable border properties: color, width, corner
 * radius and a curved-corners flag. The width and radius defaults come from static helpers that
 * switch on Device.RuntimePlatform. Because those helpers run in static field initializers, each
 * default is computed once when the type initializes, not per instance.
 */
using Xamarin.Forms;

namespace GalveTro.UI.CustomControls
{
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Gray unless set. The name string has to match the BorderColor wrapper so that bindings
        /// by name resolve to this property.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create("BorderColor", typeof(Color), typeof(CustomEntry), Color.Gray);

        public Color BorderColor
        {
            get { return (Color)GetValue(CustomEntry.BorderColorProperty); }
            set { SetValue(CustomEntry.BorderColorProperty, value); }
        }

        /// <summary>
        /// The default is evaluated once by GetBorderWidth, for example 4 on Android. Every
        /// instance starts with it unless a value is set.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create("BorderWidth", typeof(int), typeof(CustomEntry), GetBorderWidth());

        public int BorderWidth
        {
            get { return (int)GetValue(CustomEntry.BorderWidthProperty); }
            set { SetValue(CustomEntry.BorderWidthProperty, value); }
        }

        /// <summary>
        /// Unrecognised platforms fall back to the iOS value of 1.
        /// </summary>
        static int GetBorderWidth()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return 1;
                case Device.Android:
                    return 4;
                case Device.UWP:
                    return 2;
                default:
                    return 1;
            }
        }

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create("CornerRadius", typeof(double), typeof(CustomEntry), GetCornerRadius());

        public double CornerRadius
        {
            get { return (double)GetValue(CustomEntry.CornerRadiusProperty); }
            set { SetValue(CustomEntry.CornerRadiusProperty, value); }
        }

        /// <summary>
        /// As in GetBorderWidth, unrecognised platforms share the iOS value, 6.
        /// </summary>
        static double GetCornerRadius()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return 6;
                case Device.Android:
                    return 5;
                case Device.UWP:
                    return 7;
                default:
                    return 6;
            }
        }

        /// <summary>
        /// Defaults to true. CornerRadius keeps its own value whatever this flag holds.
        /// </summary>
        public static readonly BindableProperty IsCurvedCornersEnabledProperty =
            BindableProperty.Create("IsCurvedCornersEnabled", typeof(bool), typeof(CustomEntry), true);

        public bool IsCurvedCornersEnabled
        {
            get { return (bool)GetValue(CustomEntry.IsCurvedCornersEnabledProperty); }
            set { SetValue(CustomEntry.IsCurvedCornersEnabledProperty, value); }
        }
    }
}
