/*
 * Date statistics row extended with a person's name, raised through PropertyChanged like the
 * inherited properties.
 */
namespace SollaDex.Model.Mvvm
{
    public class PeopleStatisticsModel : DateStatisticsModel
    {
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                RaisedPropertyChanged("Name");
            }
        }
    }
}
