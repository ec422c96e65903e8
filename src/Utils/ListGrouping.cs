/*
 * Buckets dynamically typed items into per-day GroupedEcocash groups in one pass, searching the
 * groups built so far for a matching day. Groups come out in the order their first item appears,
 * and each keeps its items in input order. The item's date property is cut to midnight in place,
 * so the caller's objects change.
 */
using System.Collections;
using System.Collections.ObjectModel;

namespace Zalraria.Utils
{
    public static class ListGrouping
    {
        public static ObservableCollection<Models.GroupedEcocash> GroupList(IList items)
        {
            ObservableCollection<Models.GroupedEcocash> groups = new ObservableCollection<Models.GroupedEcocash>();
            // Items are dynamic, so a missing StartDate or one without a Date member fails only at
            // runtime.
            foreach (dynamic item in items)
            {
                bool isFind = false;
                foreach (var d in groups)
                {
                    // Both sides are cut to midnight before comparing, so items at 9:00 and 17:30
                    // on one day share a group; this runs only once a group exists.
                    d.eventDate = d.eventDate.Date;
                    item.StartDate = item.StartDate.Date;
                    if (d.eventDate.ToString() == item.StartDate.ToString())
                    {
                        d.Add(item);
                        isFind = true;
                        break;
                    }
                }

                if (!isFind)
                {
                    Models.GroupedEcocash elem = new Models.GroupedEcocash();
                    elem.eventDate = item.StartDate;
                    elem.Add(item);
                    groups.Add(elem);
                }
            }

            return groups;
        }

        public static ObservableCollection<Models.GroupedEcocash> GroupTrainingEvents(IList items)
        {
            ObservableCollection<Models.GroupedEcocash> groups = new ObservableCollection<Models.GroupedEcocash>();
            foreach (dynamic item in items)
            {
                bool isFind = false;
                foreach (var d in groups)
                {
                    d.eventDate = d.eventDate.Date;
                    // Same day matching as GroupList, keyed on StartTime instead of StartDate.
                    item.StartTime = item.StartTime.Date;
                    if (d.eventDate.ToString() == item.StartTime.ToString())
                    {
                        d.Add(item);
                        isFind = true;
                        break;
                    }
                }

                if (!isFind)
                {
                    Models.GroupedEcocash elem = new Models.GroupedEcocash();
                    elem.eventDate = item.StartTime;
                    elem.Add(item);
                    groups.Add(elem);
                }
            }

            return groups;
        }
    }
}
