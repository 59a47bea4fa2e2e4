/*
 * A tappable checkbox view built in code, with a two-column grid that holds a 20-unit image on the
 * left and a label on the right. Checked and Text are bindable properties. Their change callbacks
 * switch the image between checked and unchecked files and copy the text into the label. A tap
 * flips Checked when the control is enabled and then raises Clicked, and the Checked and Text
 * setters also raise CheckedChanged and TextChanged. IsEnabledCheckBox controls whether taps are
 * handled and dims the whole view to half opacity when it is off.
 */
using System;
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class VCCheckbox : ContentView
    {

        protected Grid ContentGrid;
        protected ContentView ContentContainer;
        /// <summary>
        /// Public label that shows the Text value, updated by TextValueChanged.
        /// </summary>
        public Label TextContainer;
        protected Xamarin.Forms.Image ImageContainer;

        public VCCheckbox()
        {
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapGestureOnTapped;
            GestureRecognizers.Add(tapGesture);

            ContentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The fixed 20-unit first column matches the 20x20 image, and the star column gives
            // the label all of the remaining width.
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
          
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
          
            ImageContainer = new Xamarin.Forms.Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            ImageContainer.HeightRequest = 20;
            ImageContainer.WidthRequest = 20;
            // No column is set for the image, so it goes into column 0.
            ContentGrid.Children.Add(ImageContainer);

            ContentContainer = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            Grid.SetColumn(ContentContainer, 1);

            TextContainer = new Label { TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            ContentContainer.Content = TextContainer;
            ContentGrid.Children.Add(ContentContainer);

            Content = ContentGrid;
            // Checked starts as null and its callback runs only when the value changes, so the
            // first unchecked image has to be set here directly.
            Image.Source = "imageunchecked.png";
            BackgroundColor = Color.Transparent;
        }

        public event EventHandler Clicked;



        public bool? Checked
        {
            get
            {
                if (GetValue(CheckedProperty) == null)
                {
                    return null;
                }
                else
                {
                    return (bool?)GetValue(CheckedProperty);
                }
            }
            set
            {
                // Storing the bindable value runs CheckedValueChanged, which updates the image,
                // while CheckedChanged is raised on every set, even when the value stays the same.
                SetValue(CheckedProperty, value);
                OnPropertyChanged("Checked");
                RaiseCheckedChanged();
            }
        }

        public Xamarin.Forms.Image Image
        {
            get { return ImageContainer; }
            set { ImageContainer = value; }
        }

        private void TapGestureOnTapped(object sender, EventArgs eventArgs)
        {
            if (IsEnabledCheckBox)
            {
                // True becomes false and false becomes true. A null state stays null, so tapping
                // an unset box leaves it unset but still raises CheckedChanged and Clicked.
                Checked = Checked != null ? !Checked.GetValueOrDefault() : (bool?)null;
                if (Clicked != null)
                {
                    Clicked(this, new EventArgs());
                }
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
                RaiseTextChanged();
            }
        }

        private bool _IsEnabled = true;

        public bool IsEnabledCheckBox
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabledCheckBox");
                // A disabled control is drawn at half opacity, and the view's own IsEnabled is set
                // to the same value.
                Opacity = value ? 1.0 : 0.5;
                IsEnabled = value;
            }
        }



        /// <summary>
        /// It binds two-way by default, so taps reach a bound source; the null default shows the
        /// unchecked image.
        /// </summary>
        public static BindableProperty CheckedProperty = BindableProperty.Create(propertyName: "Checked", returnType: typeof(bool?), declaringType: typeof(VCCheckbox), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: CheckedValueChanged);

        public static BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(string), declaringType: typeof(VCCheckbox), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: TextValueChanged);

        private static void TextValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (VCCheckbox)bindable;
            control.TextContainer.Text = (string)newValue;
        }

        private static void CheckedValueChanged(BindableObject bindable, object oldValue, object newValue)
         {
           var control = (VCCheckbox)bindable;
            // Only an explicit true shows the checked image, and both false and null show the
            // unchecked one.
            if (newValue !=null && ((bool)newValue) == true)
            {
                control.Image.Source = "imagechecked.png";
            }
            else
            {
                control.Image.Source = "imageunchecked.png";
            }
        }

       #region text changed event


        public event EventHandler TextChanged;

        private void RaiseTextChanged()
        {
            if (TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region checked changed event
        public event EventHandler CheckedChanged;

        private void RaiseCheckedChanged()
        {
            if (CheckedChanged != null)
            {
                CheckedChanged(this, EventArgs.Empty);
            }
        }
        #endregion


    }
}
