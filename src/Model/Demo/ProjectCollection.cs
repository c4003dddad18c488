/*
 * Serves a demo project collection from an embedded XML resource rather than a server. The
 * constructor deserializes the work items into an in-memory list and links each one back to this
 * collection. Setting ActiveProject rebuilds two fixed iterations plus a root iteration. The
 * backlog, task and burndown queries then filter that list by the active iteration's path, item
 * type and state. ActiveIteration must be assigned before the backlog or burndown methods are
 * called, because they read its path and dates, and each query pauses on the calling thread before
 * it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using System.Threading;
using System.IO;

namespace ScrumBoard.Model.Demo
{
    class ProjectCollection : IProjectCollection
    {
        public ProjectCollection(string server)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            using Stream s = assembly.GetManifestResourceStream("ScrumBoard.Model.Demo.DemoWorkItems.xml");
            // The serializer type must match the root element of the embedded XML, or ReadObject
            // fails.
            DataContractSerializer serializer = new DataContractSerializer(typeof(List<WorkItemDescriptor>));
            _workItems = (List<WorkItemDescriptor>)serializer.ReadObject(s);
            // Gives every deserialized item a reference to this collection, which it would
            // otherwise lack.
            _workItems.ForEach(wi => wi.Collection = this);
            Server = server;
        }


        #region IProjectCollection Members

        public string Name
        {
            get { return "Demo Collection"; }
        }

        public string Server
        {
            get;
            private set;
        }

        public string ActiveProject
        {
            // Reads as an empty string until a project is set, so the iteration paths built from
            // it never contain null.
            get { return _activeProject != null ? _activeProject : ""; }
            set
            {
                _activeProject = value;
                // For example, "Agile Demo Project" yields iterations with the paths "Agile Demo
                // Project\Iteration 1" and "Agile Demo Project\Iteration 2", and a root whose name
                // and path are both the project name.
                UpdateIterations();
            }
        }

        public ProcessTemplateType ActiveProjectTemplate { get { return ProcessTemplateType.Unknown; } }

        private void UpdateIterations()
        {
            List<IIterationDescriptor> iterations = new List<IIterationDescriptor>();
            iterations.Add(new IterationDescriptor("Iteration 1", ActiveProject + @"\Iteration 1"));
            iterations.Add(new IterationDescriptor("Iteration 2", ActiveProject + @"\Iteration 2"));
            Iterations = iterations;
            RootIteration = new IterationDescriptor(ActiveProject, ActiveProject);
        }

        public IEnumerable<string> Projects
        {
            get
            {
                yield return "Agile Demo Project";
                yield return "Scrum Demo Project";
            }
        }

        public IEnumerable<IIterationDescriptor> Iterations
        {
            get;
            private set;
        }

        public IIterationDescriptor RootIteration
        {
            get;
            private set;
        }

        public IEnumerable<string> SelectedProjects { get; set; }

        public IEnumerable<string> Users
        {
            get { return DemoConstants.Users; }
        }

        public IEnumerable<string> Activities
        {
            get { return DemoConstants.Activities; }
        }

        public IIterationDescriptor ActiveIteration { get; set; }

        public int NextWorkItemId
        {
            get
            {
                // Takes one more than the highest id currently in the list, for example 41 when
                // the largest is 40. It needs at least one item, because Max throws on an empty
                // sequence, and it rises as AddWorkItem adds items.
                return _workItems.Max(wi => wi.Id) + 1;
            }
        }
        /// <summary>
        /// Searches the child iterations first and falls back to the root, returning null when
        /// neither matches. ActiveProject must have been set first, since Iterations and
        /// RootIteration are only assigned there.
        /// </summary>
        public IIterationDescriptor FindIteration(string path)
        {
            IIterationDescriptor result = Iterations.FirstOrDefault(i => i.Path == path);
            if (result == null && RootIteration.Path == path)
            {
                return RootIteration;
            }
            
            return result;
        }
        /// <summary>
        /// Builds a deferred LINQ query, so ActiveIteration.Path is read when the result is
        /// enumerated, not when it is built. The product backlog is the active project's user
        /// stories outside the active iteration. The iteration backlog is the user stories whose
        /// path equals the active iteration's path, whatever their project.
        /// </summary>
        private IEnumerable<IWorkItemDescriptor> GetBacklog(bool iteration)
        {
            if (!iteration)
            {
                return from wi in _workItems where
                                    (wi.Project == ActiveProject) &&
                                    (wi.ItemType == WorkItemDescriptor.WorkItemType.UserStory) &&
                                    (wi.IterationPath != ActiveIteration.Path) select wi;
            }

            return from wi in _workItems
                   where
                   wi.IterationPath == ActiveIteration.Path &&
                   wi.ItemType == WorkItemDescriptor.WorkItemType.UserStory
                   select wi;
        }

        public IEnumerable<IWorkItemDescriptor> GetProductBacklog()
        {
            Thread.Sleep(1000);
            return GetBacklog(false);
        }

        public IEnumerable<IWorkItemDescriptor> GetIterationBacklog()
        {
            Thread.Sleep(1000);
            return GetBacklog(true);
        }

        public float[] GetActiveIterationBurndown()
        {
            // Counts the whole days between start and end. A missing date or a span shorter than
            // one day gives 0, and the method then returns null.
            int days = ActiveIteration.StartDate == null || ActiveIteration.EndDate == null ? 0 : (ActiveIteration.EndDate - ActiveIteration.StartDate).Value.Days;
            if (days == 0)
            {
                return null;
            }

            List<float> sample = new List<float>();
            Random gen = new Random();
            int totalRemaining = 100;
            // Integer division spreads 100 points of remaining work over the days. For 10 days the
            // mean is 10, and day 3 draws from 60 up to but not including 80.
            int mean = totalRemaining / days;
            for (int i = 0; i < days; i++)
            {
                // generate a sample (with random limitations)
                sample.Add(gen.Next(totalRemaining - mean * i - 10, totalRemaining - mean * i + 10));
                
                // Ends the series after the sample for today, so an iteration in progress gets one
                // value per elapsed day plus today.
                if ((ActiveIteration.StartDate.Value.AddDays(i)).Date == DateTime.Today.Date)
                {
                    // cut off for the current iteration
                    break;
                }
            }

            Thread.Sleep(2000);
            return sample.ToArray();
        }

        /// <summary>
        /// With active false it returns every task under parentId. With active true it leaves out
        /// tasks in the Closed, Done or Removed states.
        /// </summary>
        public IEnumerable<IWorkItemDescriptor> GetTasks(int parentId, bool active)
        {
            Thread.Sleep(1000);
            if (!active)
            {
                return from wi in _workItems where (wi.ItemType == WorkItemDescriptor.WorkItemType.Task) && wi.ParentId == parentId select wi;
            }

            return from wi in _workItems
                   where
                    (wi.ItemType == WorkItemDescriptor.WorkItemType.Task) && (wi.ParentId == parentId) &&
                                    ((wi.State != "Closed") && (wi.State != "Done") && (wi.State != "Removed")) 
                   select wi;
        }
        #endregion
        public void AddWorkItem(WorkItemDescriptor workItem)
        {
            // The new item also raises NextWorkItemId once its id becomes the largest in the list.
            _workItems.Add(workItem);
        }
        #region Private members

        private List<WorkItemDescriptor> _workItems;
        private string _activeProject;
        #endregion
    }
}
