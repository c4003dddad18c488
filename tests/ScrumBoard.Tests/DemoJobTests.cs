using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ScrumBoard.Model;
using ScrumBoard.ViewModel;
using Xunit;
using Demo = ScrumBoard.Model.Demo;

namespace ScrumBoard.Tests
{
    /// <summary>
    /// The board's features on the demo collection, through the Model and the view models
    /// that touch no WPF type. Each test opens its own copy of the demo data.
    /// </summary>
    public class DemoJobTests
    {
        private const string Agile = "Agile Demo Project";
        private const string Scrum = "Scrum Demo Project";
        private const string DemoCollection = "Demo Collection";

        /// <summary>
        /// A backlog that loads on the calling thread: RequestItems runs the worker and the
        /// continuation that the program's backlogs run through AsyncExecute.
        /// </summary>
        private class SyncBacklog : Backlog
        {
            private readonly bool _product;

            public SyncBacklog(bool product)
            {
                _product = product;
            }

            public override TaskContainer SelectedItem
            {
                get { return _selectedItem; }
                set { _selectedItem = value; }
            }

            public override void RequestItems(IterationNodeItem iteration)
            {
                base.RequestItems(iteration);
                OnGetBacklogItems(DoGetBacklogItems(_product));
            }

            /// <summary>
            /// A second load completing after the last one, as when Refresh is pressed again
            /// before the first load ends.
            /// </summary>
            public void CompleteAnotherLoad()
            {
                OnGetBacklogItems(DoGetBacklogItems(_product));
            }
        }

        /// <summary>
        /// A fresh demo collection made active with the given project and iteration (0 or 1, -1
        /// for the root), as the Connect dialog and the iteration choice leave it.
        /// </summary>
        private static Demo.ProjectCollection Open(string project, int iteration)
        {
            var pc = new Demo.ProjectCollection("Demo");
            pc.ActiveProject = project;
            pc.ActiveIteration = iteration < 0 ? pc.RootIteration : pc.Iterations.ElementAt(iteration);
            Configuration.Instance.ActiveCollection = pc;
            UserItem.UpdateUserList();
            return pc;
        }

        /// <summary>
        /// A story of the active iteration, through the iteration backlog query.
        /// </summary>
        private static IWorkItemDescriptor Story(Demo.ProjectCollection pc, int id)
        {
            return pc.GetIterationBacklog().Single(s => s.Id == id);
        }

        private static int[] Ids(TaskGroupItem column)
        {
            return column.Tasks.Select(t => t.Id).ToArray();
        }

        // Connecting to the demo address.
        [Fact]
        public void Connect_DemoAddress_ListsDemoCollectionWithBothProjects()
        {
            Configuration config = Configuration.Instance;
            bool tfsEnabled = config.IsTfsEnabled;
            try
            {
                // With TFS off, another address is refused and the demo still connects.
                config.IsTfsEnabled = false;
                Assert.Equal("Only demo projects are available.", config.Connect(new Uri("http://localhost:8080/tfs")));
                Assert.Null(config.Connect(new Uri(InternalConfig.DemoConnectionName)));
            }
            finally
            {
                config.IsTfsEnabled = tfsEnabled;
            }

            Assert.True(config.IsDemoMode);
            IProjectCollection pc = Assert.Single(config.Collections);
            Assert.Equal(DemoCollection, pc.Name);
            Assert.Equal(new[] { Agile, Scrum }, pc.Projects);
        }

        // The Connect dialog's project choice.
        [Fact]
        public void ConnectDialog_NeedsACheckedProject_AndKeepsTheChoice()
        {
            var pc = new Demo.ProjectCollection("Demo");
            var dialog = new ConnectToProject();
            Assert.Equal(InternalConfig.DemoConnectionName, dialog.Servers.Servers.First());

            var item = new ProjectCollectionItem(pc);
            foreach (ProjectItem project in item.Projects)
            {
                project.IsSelected = false;
            }
            dialog.ValidateSettings(null);
            Assert.False(dialog.CanConnect);
            dialog.ValidateSettings(item);
            Assert.False(dialog.CanConnect);

            item.Projects.Single(p => p.Name == Scrum).IsSelected = true;
            dialog.ValidateSettings(item);
            Assert.True(dialog.CanConnect);

            dialog.Connect(item);
            Assert.Same(pc, Configuration.Instance.ActiveCollection);
            Assert.Equal(new[] { Scrum }, pc.SelectedProjects);
            Assert.Equal(new[] { Scrum }, Configuration.Instance.GetSelectedProjects(DemoCollection));

            // The choice is in the configuration file and checks the project next time.
            Tuple<bool, string> stored = new InternalConfig().Projects[DemoCollection][Scrum];
            Assert.True(stored.Item1);
            Assert.Equal(new[] { Scrum }, new ProjectCollectionItem(pc).Projects.Where(p => p.IsSelected).Select(p => p.Name));
        }

        // A project's iterations and the iteration remembered for each project.
        [Fact]
        public void ChoosingAProject_GivesItsIterations_AndSelectsTheStoredOne()
        {
            Demo.ProjectCollection pc = Open(Agile, 0);
            Configuration.Instance.SetSelectedProjects(DemoCollection, new[] { Agile, Scrum });
            Assert.Equal(new[] { Agile + @"\Iteration 1", Agile + @"\Iteration 2" }, pc.Iterations.Select(i => i.Path));
            Assert.Same(pc.Iterations.ElementAt(1), pc.FindIteration(Agile + @"\Iteration 2"));
            Assert.Same(pc.RootIteration, pc.FindIteration(Agile));
            Assert.Null(pc.FindIteration(Scrum + @"\Iteration 1"));

            // Each project keeps its own iteration, as choosing one stores it.
            Configuration.Instance.ActiveProjectIteration = Agile + @"\Iteration 2";
            pc.ActiveProject = Scrum;
            Configuration.Instance.ActiveProjectIteration = Scrum + @"\Iteration 1";

            pc.ActiveProject = Agile;
            var iterations = new IterationCollection();
            iterations.Update();
            Assert.Equal("Product Backlog", iterations.RootIteration.DisplayName);
            Assert.Equal(Agile, iterations.RootIteration.Descriptor.Path);
            Assert.Equal(2, iterations.Items.Count);
            Assert.Equal(Agile + @"\Iteration 2", iterations.ActiveItem.Descriptor.Path);

            pc.ActiveProject = Scrum;
            iterations.Update();
            Assert.Equal(Scrum + @"\Iteration 1", iterations.ActiveItem.Descriptor.Path);
        }

        // The iteration and product backlogs, ordered, with their texts.
        [Fact]
        public void Backlogs_ListStoriesByStackRank_WithDescriptionAndCriteria()
        {
            Demo.ProjectCollection pc = Open(Agile, 0);
            var node = new IterationNodeItem(pc.ActiveIteration, null, null);
            var backlog = new SyncBacklog(false);
            backlog.RequestItems(node);
            Assert.Equal(new[] { 7, 1, 10 }, backlog.Items.Select(i => i.Id));
            Assert.All(backlog.Items, i => Assert.Same(node, i.Iteration));
            Assert.StartsWith("<p>As a <b>", backlog.Items[0].Description);
            Assert.StartsWith("<ul><li>", backlog.Items[0].AcceptanceCriteria);

            // Refresh reloads and selects the same item again.
            backlog.SelectedItem = backlog.Items[1];
            backlog.Refresh();
            Assert.Equal(1, backlog.SelectedItem.Id);
            // Two loads completing after one another list each item once.
            backlog.CompleteAnotherLoad();
            Assert.Equal(new[] { 7, 1, 10 }, backlog.Items.Select(i => i.Id));

            // The product backlog holds the project's other stories: Iteration 2 and the root.
            var product = new SyncBacklog(true);
            product.RequestItems(new IterationNodeItem(pc.RootIteration, "Product Backlog", null));
            Assert.Equal(new[] { 16, 12, 14, 17 }, product.Items.Select(i => i.Id));
        }

        // A story's tasks in the template's three board states.
        [Theory]
        [InlineData(Agile, 1, "Active,Active,Active,Closed,Closed")]
        [InlineData(Scrum, 18, "To Do,To Do,In Progress,Done,Removed")]
        public void StoryTasks_FillAllThreeStates(string project, int storyId, string states)
        {
            Demo.ProjectCollection pc = Open(project, 0);
            List<IWorkItemDescriptor> tasks = Story(pc, storyId).GetLinkedTasks().ToList();
            Assert.Equal(states.Split(','), tasks.Select(t => t.State));
            Assert.Equal(
                new[] { TaskState.NotStarted, TaskState.NotStarted, TaskState.InProgress, TaskState.Completed, TaskState.Completed },
                tasks.Select(t => t.TaskState));
            Assert.Equal(new[] { false, false, false, false, true }, tasks.Select(t => t.IsTaskRemoved));
            Assert.All(tasks, t => Assert.Equal(project + @"\Iteration 1", t.Iteration.Path));
        }

        // The board's columns, totals and filters.
        [Fact]
        public void TaskBoard_ShowsColumnsAndTotals_FilteredByUserActivityAndRemoval()
        {
            Demo.ProjectCollection pc = Open(Agile, 0);
            List<TaskItem> tasks;
            TaskContainer board = TestSetup.Board(pc, Story(pc, 1), out tasks);
            Assert.Equal(new[] { 2, 3 }, Ids(board.NotStartedTasks));
            Assert.Equal("Remaining Work: 10", board.NotStartedTasks.ShortInfo);
            Assert.Equal(new[] { 4 }, Ids(board.InProgressTasks));
            Assert.Equal("Remaining Work: 3", board.InProgressTasks.ShortInfo);
            // The removed task 6 is hidden; the Completed column has no total.
            Assert.Equal(new[] { 5 }, Ids(board.CompletedTasks));
            Assert.Null(board.CompletedTasks.ShortInfo);

            // The main window passes its filters to the boards of its iteration backlog.
            var window = new MainWindow();
            window.IterationBacklog.Items.Add(board);
            window.UserFilter = UserItem.Items.Single(u => u.Name == "Demo User 1");
            Assert.Equal(new[] { 2 }, Ids(board.NotStartedTasks));
            Assert.Equal("Remaining Work: 4", board.NotStartedTasks.ShortInfo);
            Assert.Equal(new[] { 4 }, Ids(board.InProgressTasks));
            Assert.Empty(board.CompletedTasks.Tasks);

            window.UserFilter = UserItem.EmptyItem;
            window.ActivityFilter = ActivityItem.Items.Single(a => a.Activity == "Development");
            Assert.Equal(new[] { 3 }, Ids(board.NotStartedTasks));
            Assert.Equal(new[] { 4 }, Ids(board.InProgressTasks));
            Assert.Empty(board.CompletedTasks.Tasks);

            window.ActivityFilter = ActivityItem.EmptyItem;
            try
            {
                window.IsShowRemovedTasks = true;
                Assert.Equal(new[] { 5, 6 }, Ids(board.CompletedTasks));
            }
            finally
            {
                window.IsShowRemovedTasks = false;
            }
            Assert.Equal(new[] { 5 }, Ids(board.CompletedTasks));
        }

        // Moves that each template allows or refuses, and the state they write.
        [Fact]
        public void MovingTasks_FollowsTheTemplatesRules()
        {
            // Agile: closing zeroes the remaining work; a closed task cannot go back to Not Started.
            Demo.ProjectCollection agile = Open(Agile, 0);
            List<TaskItem> tasks;
            TaskContainer board = TestSetup.Board(agile, Story(agile, 1), out tasks);
            TaskItem open = tasks.Single(t => t.Id == 2);
            Assert.True(board.CompletedTasks.CanAcceptTask(open));
            Assert.True(open.IsAboutToClose);
            open.Descriptor.TaskState = open.TransitionTarget;
            Assert.Equal(new object[] { "Closed", "Completed", 0f }, new object[] { open.Descriptor.State, open.Descriptor.Reason, open.Descriptor.RemainingWork });
            TaskItem closed = tasks.Single(t => t.Id == 5);
            Assert.False(board.NotStartedTasks.CanAcceptTask(closed));
            Assert.Equal(TaskItem.TaskAction.Undefined, closed.ExpectedAction);

            // Agile has no in-progress state: logged hours put an active task in progress.
            IWorkItemDescriptor active = tasks.Single(t => t.Id == 3).Descriptor;
            Assert.True(active.IsTaskTransitionAllowed(TaskState.InProgress));
            active.TaskState = TaskState.InProgress;
            Assert.Equal(TaskState.NotStarted, active.TaskState);
            active.CompletedWork = 1;
            Assert.Equal(TaskState.InProgress, active.TaskState);

            // Scrum: To Do goes to In Progress, not straight to Done; a removed task stays.
            Demo.ProjectCollection scrum = Open(Scrum, 0);
            board = TestSetup.Board(scrum, Story(scrum, 18), out tasks);
            TaskItem toDo = tasks.Single(t => t.Id == 19);
            Assert.False(board.CompletedTasks.CanAcceptTask(toDo));
            Assert.True(board.InProgressTasks.CanAcceptTask(toDo));
            toDo.Descriptor.TaskState = toDo.TransitionTarget;
            Assert.Equal(new[] { "In Progress", "Work started" }, new[] { toDo.Descriptor.State, toDo.Descriptor.Reason });
            Assert.False(board.InProgressTasks.CanAcceptTask(tasks.Single(t => t.Id == 23)));
        }

        // A new task saved with the next free id and linked to its story.
        [Fact]
        public void NewTask_IsSavedWithTheNextFreeId_AndListedUnderItsStory()
        {
            Demo.ProjectCollection pc = Open(Scrum, 0);
            IWorkItemDescriptor story = Story(pc, 24);
            var board = new TaskContainer(story, new IterationNodeItem(pc.ActiveIteration, null, null));
            TaskItem task = board.NotStartedTasks.CreateNewTask();
            Assert.Equal(TaskItem.TaskAction.Create, task.ExpectedAction);
            Assert.Equal(TaskState.NotStarted, task.State);

            IWorkItemDescriptor desc = task.Descriptor;
            Assert.Equal(0, desc.Id);
            Assert.Equal(story.Iteration.Path, desc.Iteration.Path);
            Assert.Equal(story.AssignedTo, desc.AssignedTo);
            desc.Title = "Write the release notes";
            Assert.True(desc.Save());
            Assert.Equal(35, desc.Id);

            story.AddChild(desc);
            Assert.Contains(desc, story.GetLinkedTasks());
            Assert.Equal(36, pc.NextWorkItemId);
        }

        // Removing a task in each template.
        [Theory]
        [InlineData(Agile, 1, 3, "Closed", "Cut")]
        [InlineData(Scrum, 18, 20, "Removed", "Removed from the backlog")]
        public void RemovedTask_IsMarkedRemovedAndCompleted(string project, int storyId, int taskId, string state, string reason)
        {
            Demo.ProjectCollection pc = Open(project, 0);
            IWorkItemDescriptor task = pc.GetTasks(storyId, false).Single(t => t.Id == taskId);
            Assert.True(task.CanRemoveTask);
            task.RemoveTask();
            Assert.Equal(new object[] { state, reason, 0f }, new object[] { task.State, task.Reason, task.RemainingWork });
            Assert.False(task.CanRemoveTask);

            // On a new board it sits, hidden, in the Completed column.
            var item = new TaskItem(task);
            Assert.True(item.IsRemoved);
            Assert.Equal(TaskState.Completed, item.State);
        }

        // A story moved to another iteration takes its active or all of its tasks along.
        [Fact]
        public void MovedStory_TakesActiveOrAllTasksAlong()
        {
            Demo.ProjectCollection pc = Open(Agile, 0);
            IWorkItemDescriptor story = Story(pc, 1);
            List<IWorkItemDescriptor> tasks = story.GetLinkedTasks().ToList();
            IIterationDescriptor target = pc.Iterations.ElementAt(1);

            // As TaskContainer saves a dropped story: its iteration, then its tasks.
            story.Iteration = target;
            story.SetLinkedTasksIteration(true, story.Iteration);
            Assert.Equal(new[] { 2, 3, 4 }, tasks.Where(t => t.Iteration == target).Select(t => t.Id));

            story.SetLinkedTasksIteration(false, story.Iteration);
            Assert.All(tasks, t => Assert.Equal(target.Path, t.Iteration.Path));

            pc.ActiveIteration = target;
            Assert.Equal(new[] { 1, 12, 14 }, pc.GetIterationBacklog().Select(s => s.Id));
        }

        // The burndown with dates in progress, past and missing.
        [Fact]
        public void Burndown_GivesOneValueADay_UpToTodayOrTheEnd()
        {
            Demo.ProjectCollection pc = Open(Scrum, 1);
            Assert.Null(pc.GetActiveIterationBurndown());

            // The dates set on the iteration are kept in the configuration.
            var node = new IterationNodeItem(pc.ActiveIteration, null, null);
            DateTime today = DateTime.Today;
            node.End = today.AddDays(9);
            node.Start = today.AddDays(-5);
            Assert.Equal(Tuple.Create(today.AddDays(-5), today.AddDays(9)), Configuration.Instance.Iterations[pc.ActiveIteration.Path]);
            // A start that is not before the end is ignored.
            node.Start = today.AddDays(9);
            Assert.Equal(today.AddDays(-5), pc.ActiveIteration.StartDate);

            // 14 days in progress: values up to today, falling by about 100 / 14 a day.
            float[] values = pc.GetActiveIterationBurndown();
            Assert.Equal(6, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                Assert.InRange(values[i], 90 - 7 * i, 109 - 7 * i);
            }

            // A past iteration gives a value for every day.
            node.Start = today.AddDays(-30);
            node.End = today.AddDays(-16);
            Assert.Equal(14, pc.GetActiveIterationBurndown().Length);
        }

        // The demo data itself: ids, links, names and texts every test above relies on.
        [Fact]
        public void DemoData_HasUniqueIds_AndTasksThatFitTheirStory()
        {
            List<Demo.WorkItemDescriptor> items;
            using (Stream s = typeof(Configuration).Assembly.GetManifestResourceStream("ScrumBoard.Model.Demo.DemoWorkItems.xml"))
            {
                items = (List<Demo.WorkItemDescriptor>)new DataContractSerializer(typeof(List<Demo.WorkItemDescriptor>)).ReadObject(s);
            }
            Assert.Equal(Enumerable.Range(1, items.Count), items.Select(i => i.Id).OrderBy(id => id));

            Dictionary<int, Demo.WorkItemDescriptor> stories = items
                .Where(i => i.ItemType == Demo.WorkItemDescriptor.WorkItemType.UserStory)
                .ToDictionary(i => i.Id);
            foreach (Demo.WorkItemDescriptor story in stories.Values)
            {
                Assert.Equal(story.Project == Agile ? "Agile" : "Scrum", story.Template.ToString());
                Assert.Contains(story.State, story.States);
                Assert.StartsWith("<p>", story.DescriptionHtml);
                Assert.StartsWith("<ul>", story.AcceptanceCriteriaHtml);
            }
            foreach (string project in new[] { Agile, Scrum })
            {
                Assert.Equal(
                    new[] { project, project + @"\Iteration 1", project + @"\Iteration 2" },
                    stories.Values.Where(s => s.Project == project).Select(s => s.IterationPath).Distinct().OrderBy(p => p));
            }

            foreach (Demo.WorkItemDescriptor task in items.Where(i => !stories.ContainsKey(i.Id)))
            {
                Demo.WorkItemDescriptor story = stories[task.ParentId];
                Assert.Equal(story.Template, task.Template);
                Assert.Equal(story.Project, task.Project);
                Assert.Equal(story.IterationPath, task.IterationPath);
                Assert.Contains(task.AssignedTo, Demo.DemoConstants.Users);
                Assert.Contains(task.Activity, Demo.DemoConstants.Activities);
            }
        }
    }
}
