/*
 * Wraps each user of the active collection in an item with a name and color index, plus one shared
 * empty item that stands for everyone. UpdateUserList must run before SingleOrEmpty, because Items
 * stays null until then. Items are equal when their names match.
 */
using System.Collections.Generic;
using System.Linq;
using ScrumBoard.Model;

namespace ScrumBoard.ViewModel
{
    class UserItem
    {
        public static UserItem EmptyItem { get; private set; }
        public static IEnumerable<UserItem> Items { get; private set; }

        public string Name { get; private set; }
        public int ColorIndex { get; private set; }
        /// <summary>
        /// Only EmptyItem is empty, since it gets index -1 and user items start at 10.
        /// </summary>
        public bool IsEmpty { get { return ColorIndex < 0; } }

        static UserItem()
        {
            EmptyItem = new UserItem("Assigned to everyone", -1);
        }

        public static void UpdateUserList()
        {
            // The query captures this counter and increments it per user, so three users get 10,
            // 11 and 12.
            int colorIndex = 10;
            var items = from u in Configuration.Instance.ActiveCollection.Users
                        select new UserItem(u, colorIndex++);
            // ToList runs the query once, so color indexes stay fixed however often Items is
            // enumerated.
            Items = items.ToList();
        }

        public static UserItem SingleOrEmpty(string name)
        {
            // A name held by two users throws, and an unknown name gives EmptyItem.
            return Items.SingleOrDefault(i => i.Name == name) ?? EmptyItem;
        }

        private UserItem(string name, int colorIndex)
        {
            this.Name = name;
            this.ColorIndex = colorIndex;
        }

        public bool Compare(UserItem item)
        {
            // The empty item matches any item, so it works as "no filter".
            return IsEmpty || Equals(item);
        }

        #region Overrides

        public override bool Equals(object obj)
        {
            var other = obj as UserItem;
            if (other != null && other.Name == Name)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
