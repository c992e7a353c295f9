/*
 * Chooses a data template for flight tree items: the detail template goes only to a leaf that is
 * the sole child of its parent, and every other item, including items without a parent, gets the
 * default.
 */
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI.Selector
{
    public class FlightTreeItemSelector : DataTemplateSelector
    {
        public DataTemplate DefaultDataTemplate
        {
            get;set;
        }
        public DataTemplate DetailDataTemplate
        {
            get; set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FlightViewModel containerData = item as FlightViewModel;

            if(containerData ==null || containerData.Parent==null)
            {
                return DefaultDataTemplate;
            }

            // A null Children marks a leaf. For example, a leaf with FlightIndex 3 whose parent's
            // single child also has FlightIndex 3 gets the detail template.
            if(containerData.Children == null && containerData.Parent.Children.Length == 1 && 
                containerData.Parent.Children[0].Flight.FlightIndex == containerData.Flight.FlightIndex)
            {
                return DetailDataTemplate;
            }
            return DefaultDataTemplate;
        }
    }
}
