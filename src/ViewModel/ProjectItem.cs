namespace ScrumBoard.ViewModel
{
    /// <summary>
    /// One project of a collection in the Connect dialog, checked when it is to be shown.
    /// </summary>
    class ProjectItem
    {
        public ProjectItem(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsSelected { get; set; }
    }
}
