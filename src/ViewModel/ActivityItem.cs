using System.Collections.Generic;
using System.Linq;

namespace ScrumBoard.ViewModel
{
    /// <summary>
    /// Represents a task activity item in the UI (and its associated icon via indirection).
    /// </summary>
    class ActivityItem
    {
        /// <summary>
        /// Static activity map (activity to image icon).
        /// </summary>
        private static readonly string[] _activityMap = {
                                                            "Deployment",
                                                            "Design",
                                                            "Development",
                                                            "Documentation",
                                                            "Requirements",
                                                            "Testing"
                                                        };  

        /// <summary>
        /// Static list of single empty/non-filtering item.
        /// </summary>
        public static ActivityItem EmptyItem { get; private set; }
        
        /// <summary>
        /// Static list of items.
        /// </summary>
        public static IEnumerable<ActivityItem> Items { get; private set; }

        /// <summary>
        /// Static ctor - initializes activity items.
        /// </summary>
        static ActivityItem()
        {
            // Runs on first use of the type and reads the active collection at that moment. Items
            // is never rebuilt, so a later collection change is not reflected. An exception here
            // makes the type unusable for the rest of the process.
            EmptyItem = new ActivityItem();

            List<ActivityItem> items = new List<ActivityItem>();
            
            foreach (string activity in Model.Configuration.Instance.ActiveCollection.Activities)
            {
                items.Add(new ActivityItem(activity));
            }

            Items    = items;
        }

        /// <summary>
        /// Create the empty item.
        /// </summary>
        private ActivityItem()
        {
            Activity = "Show all activities";
            IconIndex = -1;
        }

        /// <summary>
        /// Create an activity item that matches the argument.
        /// </summary>
        /// <param name="activity"></param>
        private ActivityItem(string activity)
        {
            Activity = activity;
            IconIndex = -1;

            // An activity's position in _activityMap is its icon index, so the array order must
            // follow the icon strip. Names not listed keep -1 and count as empty.
            for (int index = 0; index < _activityMap.Length; index++)
            {
                if (_activityMap[index] == activity)
                {
                    IconIndex = index;
                    break;
                }
            }
        }

        /// <summary>
        /// Return the item that matches the string or empty.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static ActivityItem SingleOrEmpty(string activity)
        {
            // SingleOrDefault throws if two items share an activity name; an unknown name returns
            // EmptyItem.
            var item = Items.SingleOrDefault(i => i.Activity == activity);

            if (item == null)
            {
                return EmptyItem;
            }

            return item;
        }

        /// <summary>
        /// Equality comparison (relies on IsEmpty property to determine if comparison
        /// should be by activity or not).
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Compare(ActivityItem item)
        {
            // This is a filter test: an empty or unrecognized item matches every item. Example:
            // EmptyItem.Compare(Testing) is true, while Design.Compare(Testing) is false.
            return (IsEmpty || Equals(item));
        }

        /// <summary>
        /// Equality comparison based on the activity.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            ActivityItem item = obj as ActivityItem;

            if (item != null && item.Activity == Activity)
            {
                return true;
            }

            return false;
        }  
        
        /// <summary>
        /// Hash code based on the activity.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Kept consistent with Equals, which also compares only Activity.
            return Activity.GetHashCode();
        }

        /// <summary>
        /// The activity associated with the particular item.
        /// </summary>
        public string Activity { get; private set; }

        /// <summary>
        /// The index into the bitmap strip of icons that corresponds to the associated
        /// activity.
        /// </summary>
        public int IconIndex { get; private set; }

        /// <summary>
        /// True if the current item is the empty (non-filtering) or has an unrecognized
        /// activity.
        /// </summary>
        public bool IsEmpty 
        { 
            get
            {
                return IconIndex < 0;
            }
        }

        /// <summary>
        /// Activity.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Activity;
        }
    }
}
