/*
 * Row model for a list that mixes groups and employees. Type tells which one Value holds, and
 * Name, Detail, TextColor and IsSelected drive the row display. Detail, TextColor and IsSelected
 * raise change notifications.
 */
namespace NorriNo.ViewModels
{
    public abstract class BaseGroupsListViewModel : BaseViewModel
    {
        public enum ModelType { Group, Employee };

        protected BaseGroupsListViewModel()
        {
        }

        public string Name { get; set; }

        public ModelType Type { get; set; }

        public object Value { get; set; }

        protected string _textColor;
        public string TextColor { get { return _textColor; } set { SetProperty(ref _textColor, value); } }

        protected string _detail;
        public string Detail { get { return _detail; } set { SetProperty(ref _detail, value); } }

        public virtual bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }

        protected bool _isSelected;
    }
}
