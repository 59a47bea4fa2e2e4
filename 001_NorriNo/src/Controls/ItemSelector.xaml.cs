/*
 * A tappable row control that shows a title and a trailing icon and forwards taps to bound
 * commands. Tapping the title runs SelectItemCommand. Tapping the icon runs ItemDescriptionCommand
 * when HasDescription is true, and SelectItemCommand otherwise. Icon visibility is recomputed when
 * HasDescription, the select command or that command's CanExecute state changes, which relies on
 * detaching from the old command before attaching to the new one.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemSelector : StackLayout
    {
        /// <summary>
        /// Each new value is pushed straight into the selectTitle label; SelectTitle is the CLR
        /// accessor for this property.
        /// </summary>
        public static readonly BindableProperty SelectItemTextProperty = BindableProperty.Create("SelectItemText", typeof(string), typeof(ItemSelector), default, propertyChanged: (bindable, oldValue, newValue) => ((ItemSelector)bindable).selectTitle.Text = (string)newValue);
        public string SelectTitle { get => (string)GetValue(SelectItemTextProperty); set => SetValue(SelectItemTextProperty, value); }

        /// <summary>
        /// Swaps the icon between the info and chevron images and re-evaluates visibility, because
        /// a description keeps the icon visible whatever the command state is.
        /// </summary>
        public static readonly BindableProperty HasDescriptionProperty = BindableProperty.Create(nameof(HasDescription), typeof(bool), typeof(ItemSelector), default(bool), propertyChanged: (bindable, oldValue, newValue) =>
        {
            ((ItemSelector)bindable).SelectorIcon.Source = (ImageSource)((bool)newValue ? "ic_info_outline_black.png" : "ic_chevron_right_black.png");
            ((ItemSelector)bindable).UpdateSelectorIconVisibility();
        });
        public bool HasDescription { get => (bool)GetValue(HasDescriptionProperty); set => SetValue(HasDescriptionProperty, value); }

        public static readonly BindableProperty SelectItemCommandProperty = BindableProperty.Create(nameof(SelectItemCommand), typeof(ICommand), typeof(ItemSelector), propertyChanged: (bindable, oldValue, newValue) => ((ItemSelector)bindable).OnSelectItemCommandChanged());
        public ICommand SelectItemCommand { get => (ICommand)GetValue(SelectItemCommandProperty); set => SetValue(SelectItemCommandProperty, value); }

        public static readonly BindableProperty ItemDescriptionCommandProperty = BindableProperty.Create(nameof(ItemDescriptionCommand), typeof(ICommand), typeof(ItemSelector));
        public ICommand ItemDescriptionCommand { get => (ICommand)GetValue(ItemDescriptionCommandProperty); set => SetValue(ItemDescriptionCommandProperty, value); }

        public ItemSelector()
        {
            InitializeComponent();
        }

        private void OnSelectTitleTapped(object sender, EventArgs args)
        {
            // Only a Xamarin.Forms Command instance is executed; other ICommand implementations
            // are ignored, as is a command whose CanExecute returns false.
            if (SelectItemCommand is Command command && command.CanExecute(null))
                command.Execute(null);
        }

        private void OnSelectorIconTapped(object sender, EventArgs args)
        {
            if ((HasDescription ? ItemDescriptionCommand : SelectItemCommand) is Command command && command.CanExecute(null))
                command.Execute(null);
        }

        protected override void OnPropertyChanging(string propertyName = null)
        {
            // This runs before the new value is stored, so SelectItemCommand still returns the old
            // command and its handler is detached before the replacement subscribes.
            if (propertyName == SelectItemCommandProperty.PropertyName && SelectItemCommand != null)
                SelectItemCommand.CanExecuteChanged -= SelectItemCommandCanExecuteChanged;
            base.OnPropertyChanging(propertyName);
        }

        private void OnSelectItemCommandChanged()
        {
            if (SelectItemCommand != null)
                SelectItemCommand.CanExecuteChanged += SelectItemCommandCanExecuteChanged;
            // Called directly so the icon reflects the new command at once, including when it is
            // null.
            SelectItemCommandCanExecuteChanged(this, EventArgs.Empty);
        }

        private void SelectItemCommandCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            UpdateSelectorIconVisibility();
        }

        private void UpdateSelectorIconVisibility()
        {
            // && binds tighter than ||, so HasDescription false with a null command hides the
            // icon.
            SelectorIcon.IsVisible = HasDescription || SelectItemCommand != null && SelectItemCommand.CanExecute(null);
        }
    }
}
