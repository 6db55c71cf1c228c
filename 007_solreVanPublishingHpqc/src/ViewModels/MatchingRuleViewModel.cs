/*
 * Holds one editable matching rule: a primary value paired with a chosen lookup list, plus the
 * lists the user may pick from. Each setter raises a change notification only when the new value
 * differs from the old one, and ToModel turns the current primary value and selected list into a
 * MatchingRule.
 */
namespace solreVan.Publishing.Hpqc.ViewModels
{
    using Caliburn.PresentationFramework;
    using log4net;
    using Models;
    using System.Collections.ObjectModel;
    using System.Reflection;

    internal class MatchingRuleViewModel : PropertyChangedBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _primaryValue;

        private LookupList _secondaryList;

        /// <summary>
        /// Starts as an empty collection rather than null, so the getter returns null only if null
        /// is assigned later.
        /// </summary>
        private ObservableCollection<LookupList> _availableList = new ObservableCollection<LookupList>();

        public string PrimaryValue
        {
            get { return _primaryValue; }
            set
            {
                if (_primaryValue != value)
                {
                    _primaryValue = value;
                    NotifyOfPropertyChange(() => PrimaryValue);
                }
            }
        }

        public LookupList SecondaryList
        {
            get { return _secondaryList; }
            set
            {
                if (_secondaryList != value)
                {
                    _secondaryList = value;
                    if (_secondaryList != null)
                    {
                        // The name of each newly chosen list is logged at debug level; setting the
                        // list to null logs nothing.
                        Log.Debug(_secondaryList.Name);
                    }
                    NotifyOfPropertyChange(() => SecondaryList);
                }
            }
        }

        public ObservableCollection<LookupList> AvailableList
        {
            get { return _availableList; }
            set
            {
                if (_availableList != value)
                {
                    _availableList = value;
                    NotifyOfPropertyChange(() => AvailableList);
                }
            }
        }

        /// <summary>
        /// The available lists are not carried into the model, and the selected list is passed by
        /// reference, not copied.
        /// </summary>
        public MatchingRule ToModel()
        {
            return new MatchingRule
                       {
                           PrimaryValue = PrimaryValue,
                           SecondaryList = SecondaryList
                       };
        }
    }
}
