/*
 * Runs the board's TFS features end to end against an in-process server that ServerSetup registers
 * at a fixed address. The constructor builds that server with one account, one collection and two
 * projects (iterations, work item types, field values and parent-child links), and records each
 * seeded WorkItem in _items by title. Each test then calls Open, which connects the Configuration
 * singleton as alice and selects a project and iteration, and reads items back through
 * IProjectCollection and IWorkItemDescriptor, or through TaskContainer via TestSetup.Board. Story
 * and Sprint map a project name to its seeded parent item and first sprint, so each theory runs
 * the same steps on both templates. Some tests edit the kept WorkItem objects directly and save
 * them before reading through the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumBoard.Model;
using ScrumBoard.ViewModel;
using TeamFoundation.StandIn;
using Xunit;

namespace ScrumBoard.Tests
{
    /// <summary>
    /// The board's features on TFS, through Configuration.Connect and the Model's TFS classes, on
    /// a stand-in server that each test sets up afresh: an Agile-like and a Scrum-like project.
    /// </summary>
    public class TfsJobTests
    {
        /// <summary>
        /// The constructor registers the server at this address and Open connects to it; one
        /// connect case swaps the port to 8081, where nothing is registered, and expects the error
        /// to name that host and port.
        /// </summary>
        private static readonly Uri Address = new Uri("http://localhost:8080/tfs/");
        /// <summary>
        /// The values offered for Assigned To in every type; the connect test expects pc.Users to
        /// equal this array in this order.
        /// </summary>
        private static readonly string[] Users = { "Alice Smith", "Bob Jones" };
        /// <summary>
        /// The allowed Activity values; the progress test saves "Testing" from this list and
        /// expects "Juggling", which is not in it, to be refused.
        /// </summary>
        private static readonly string[] Activities = { "Deployment", "Design", "Development", "Documentation", "Requirements", "Testing" };

        /// <summary>
        /// _server lets a test change AcceptsWindowsUser, _collection is used by Link to add links,
        /// and _agile lets the burndown test seed more tasks after construction.
        /// </summary>
        private readonly ServerSetup _server;
        private readonly CollectionSetup _collection;
        private readonly ProjectSetup _agile;
        // The seeded work items by title, as the server saved them.
        private readonly Dictionary<string, WorkItem> _items = new Dictionary<string, WorkItem>();

        public TfsJobTests()
        {
            // xUnit creates a new instance of the class for each test, so this whole setup runs
            // again before every test.
            _server = ServerSetup.Register(Address);
            // The account Open signs in with; the connect theory also tries it with a wrong
            // password.
            _server.AddAccount("alice", "secret", "CORP");
            _collection = _server.AddCollection("DefaultCollection");

            ProjectSetup agile = _agile = _collection.AddProject("Agile");
            agile.AddIteration("Sprint 1");
            agile.AddIteration("Sprint 2");
            // Agile items are ranked by Stack Rank, the field Titles later sorts on.
            agile.AddType("User Story").Field("State", "Active", "Resolved", "Closed").Field("Stack Rank").Field("Assigned To", Users);
            agile.AddType("Bug").Field("State", "Active", "Resolved", "Closed").Field("Stack Rank").Field("Repro Steps").Field("Assigned To", Users);
            // The Agile Task type has Completed Work and no Blocked field, while the Scrum Task
            // type has Blocked and no Completed Work; the progress test tells them apart through
            // HasCompletedHours and HasBlockedState.
            agile.AddType("Task").Field("State", "Active", "Closed").Field("Reason", "New", "Completed", "Cut", "Reactivated")
                .Field("Original Estimate").Field("Completed Work").Field("Remaining Work").Field("Activity", Activities).Field("Assigned To", Users);
            // "Log in" is the Agile parent item (see Story); its plain-text description with "&"
            // is expected back wrapped in a pre element with "&amp;".
            Add(agile, "User Story", "Log in", "Sprint 1", "State", "Active", "Stack Rank", 2.0, "Description", "Users sign in & out.");
            Add(agile, "User Story", "Sign out", "Sprint 1", "State", "Active", "Stack Rank", 1.0);
            // Closed and resolved items are seeded so the backlog theory can expect them to be
            // missing from both backlogs.
            Add(agile, "User Story", "Old login", "Sprint 1", "State", "Closed", "Stack Rank", 0.0);
            Add(agile, "User Story", "Profile", "Sprint 2", "State", "Active", "Stack Rank", 3.0);
            // Items seeded with a null iteration are ones the backlog theory expects in the
            // product backlog rather than the iteration backlog.
            Add(agile, "User Story", "Search", null, "State", "Active", "Stack Rank", 4.0);
            Add(agile, "User Story", "Reports", null, "State", "Resolved");
            Add(agile, "Bug", "Crash on login", "Sprint 1", "State", "Active", "Repro Steps", "<p>Press Enter</p>");
            Add(agile, "Bug", "Typo", null, "State", "Active");
            // One task per column: the column theory expects Design form as not started, Code form
            // (Reason "New", some work done) as in progress, and Review form (Closed) as
            // completed.
            Add(agile, "Task", "Design form", "Sprint 1", "State", "Active", "Remaining Work", 4.0, "Completed Work", 0.0, "Activity", "Design");
            Add(agile, "Task", "Code form", "Sprint 1", "State", "Active", "Reason", "New", "Remaining Work", 3.0, "Completed Work", 2.0, "Assigned To", "Alice Smith");
            Add(agile, "Task", "Review form", "Sprint 1", "State", "Closed", "Reason", "Completed", "Remaining Work", 0.0);
            // Makes the three tasks children of "Log in", which is how GetLinkedTasks later finds
            // them.
            Link("Log in", "Design form", "Code form", "Review form");

            ProjectSetup scrum = _collection.AddProject("Scrum");
            // Scrum sprints sit under "Release 1", so the top of the iteration tree lists only
            // "Release 1" and Sprint returns a three-level path.
            const string S1 = @"Release 1\Sprint 1";
            scrum.AddIteration(S1);
            scrum.AddIteration(@"Release 1\Sprint 2");
            string[] states = { "New", "Approved", "Committed", "Done", "Removed" };
            // This type ranks by Backlog Priority and describes by Description HTML; the backlog
            // theory still expects rank order, Cart (5) before Checkout (10).
            scrum.AddType("Product Backlog Item").Field("State", states).Field("Backlog Priority").Field("Description HTML")
                .Field("Acceptance Criteria").Field("Assigned To", Users);
            scrum.AddType("Bug").Field("State", states).Field("Backlog Priority").Field("Repro Steps").Field("Assigned To", Users);
            // Unlike Agile, Scrum has a separate Removed state for tasks, which the remove theory
            // expects in place of Closed with Reason "Cut".
            scrum.AddType("Task").Field("State", "To Do", "In Progress", "Done", "Removed")
                .Field("Reason", "New task", "Work started", "Work finished", "Work stopped", "Additional work found", "Removed from the backlog")
                .Field("Remaining Work").Field("Blocked", "Yes").Field("Activity", Activities).Field("Assigned To", Users);
            Add(scrum, "Product Backlog Item", "Checkout", S1, "State", "Committed", "Backlog Priority", 10.0,
                "Description HTML", "<p>Pay</p>", "Acceptance Criteria", "<ul><li>Paid</li></ul>");
            Add(scrum, "Product Backlog Item", "Cart", S1, "State", "Committed", "Backlog Priority", 5.0);
            Add(scrum, "Product Backlog Item", "Gift cards", @"Release 1\Sprint 2", "State", "New");
            Add(scrum, "Product Backlog Item", "Wishlist", null, "State", "New", "Backlog Priority", 20.0);
            Add(scrum, "Product Backlog Item", "Coupons", null, "State", "Done");
            Add(scrum, "Bug", "Wrong total", S1, "State", "Committed", "Repro Steps", "<p>Add two</p>");
            Add(scrum, "Bug", "Slow page", null, "State", "New");
            // One task per state; "Fax receipt" is Removed, and the column theory expects it to
            // read as completed and removed yet stay out of the completed column.
            Add(scrum, "Task", "Add button", S1, "State", "To Do", "Reason", "New task", "Remaining Work", 2.0);
            Add(scrum, "Task", "Call bank", S1, "State", "In Progress", "Reason", "Work started", "Remaining Work", 5.0, "Activity", "Development");
            Add(scrum, "Task", "Write receipt", S1, "State", "Done", "Reason", "Work finished", "Remaining Work", 0.0);
            Add(scrum, "Task", "Fax receipt", S1, "State", "Removed", "Reason", "Removed from the backlog", "Remaining Work", 0.0);
            Link("Checkout", "Add button", "Call bank", "Write receipt", "Fax receipt");
        }

        /// <summary>
        /// The fields array alternates a field name and its value, so pairs are read at i and i+1;
        /// with an odd count fields[i + 1] throws, and a repeated name keeps its last value. The
        /// result is stored under its title, so titles must be unique across both projects or a
        /// later item replaces the earlier entry.
        /// </summary>
        private void Add(ProjectSetup project, string type, string title, string iteration, params object[] fields)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                values[(string)fields[i]] = fields[i + 1];
            }
            // The returned WorkItem is kept so tests can edit it and save it straight to the
            // store, outside the model.
            _items[title] = project.AddWorkItem(type, title, iteration, values);
        }

        /// <summary>
        /// Parent and children are looked up by title in _items, so each must have been added first
        /// or the indexer throws KeyNotFoundException.
        /// </summary>
        private void Link(string parent, params string[] children)
        {
            foreach (string child in children)
            {
                _collection.AddLink(_items[parent].Id, _items[child].Id);
            }
        }

        /// <summary>
        /// Paths start with the project name; any name other than "Agile" gets the Scrum path.
        /// </summary>
        private static string Sprint(string project)
        {
            return project == "Agile" ? @"Agile\Sprint 1" : @"Scrum\Release 1\Sprint 1";
        }

        /// <summary>
        /// The seeded parent item of each project that has tasks linked to it.
        /// </summary>
        private static string Story(string project)
        {
            return project == "Agile" ? "Log in" : "Checkout";
        }

        /// <summary>
        /// Connects as alice and opens the project and iteration (by default its first sprint) as
        /// the Connect dialog and the iteration choice leave them.
        /// </summary>
        private static IProjectCollection Open(string project, string iteration = null)
        {
            // The credential is set before Connect; a null result means the connection succeeded,
            // and a message means it failed, as the connect theory checks.
            Configuration config = Configuration.Instance;
            config.ActiveUser = new NetworkCredential("alice", "secret", "CORP");
            Assert.Null(config.Connect(Address));
            // Single requires exactly one collection to have been listed by the connection.
            IProjectCollection pc = config.Collections.Single();
            pc.ActiveProject = project;
            // Passing a project name as the iteration selects the root, which the connect test
            // does with "Agile".
            pc.ActiveIteration = pc.FindIteration(iteration ?? Sprint(project));
            config.ActiveCollection = pc;
            UserItem.UpdateUserList();
            return pc;
        }

        // A backlog item of the active iteration or of the product backlog, loaded afresh.
        private static IWorkItemDescriptor Item(IProjectCollection pc, string title)
        {
            // Each call queries the server afresh, so tests use it to see what was saved. Single
            // needs the title exactly once across both backlogs: closed items are absent, and bugs
            // appear only while IsShowBugs is on, which is why the description theory turns it on
            // for its bug rows.
            return pc.GetIterationBacklog().Concat(pc.GetProductBacklog()).Single(i => i.Title == title);
        }

        private static IWorkItemDescriptor Task(IWorkItemDescriptor item, string title)
        {
            // Reads the parent's linked tasks, so only tasks linked through Link or AddChild are
            // found.
            return item.GetLinkedTasks().Single(t => t.Title == title);
        }

        // The titles of the tasks in an iteration, read from the store.
        private static string TasksIn(IProjectCollection pc, string path)
        {
            // The cast reaches the WorkItemStore so the query runs outside the model; @path is
            // filled from the context dictionary.
            WorkItemStore store = ((ScrumBoard.Model.TFS.ProjectCollection)pc).Store;
            var context = new Dictionary<string, object> { { "path", path } };
            WorkItemCollection tasks = store.Query("Select [Title] From WorkItems Where [Work Item Type] = 'Task' AND [Iteration Path] = @path", context);
            // Titles are sorted alphabetically and joined with commas, e.g. "Code form,Design
            // form".
            return string.Join(",", tasks.Select(t => t.Title).OrderBy(t => t));
        }

        private static string Titles(IEnumerable<IWorkItemDescriptor> items)
        {
            // Ascending by StackRank, so Sign out (1.0) comes before Log in (2.0).
            return string.Join(",", items.OrderBy(i => i.StackRank).Select(i => i.Title));
        }

        // Connecting lists the collection and its projects.
        [Fact]
        public void Connect_WithTheRightPassword_ListsCollectionAndProjects()
        {
            IProjectCollection pc = Open("Agile", "Agile");
            Assert.False(Configuration.Instance.IsDemoMode);
            Assert.Equal("DefaultCollection", pc.Name);
            Assert.Equal("localhost", pc.Server);
            // The projects are expected in the order the constructor added them.
            Assert.Equal(new[] { "Agile", "Scrum" }, pc.Projects);
            Assert.Equal(Users, pc.Users);
        }

        // A refused credential, the Windows user and an unknown address.
        [Theory]
        [InlineData("alice", "wrong", false, 8080, "Unauthorized")]
        [InlineData("Default User", null, false, 8080, "Unauthorized")]
        [InlineData("alice", "wrong", true, 8080, null)]
        [InlineData("alice", "secret", false, 8081, "localhost:8081")]
        public void Connect_ChecksTheCredentialAndTheAddress(string user, string password, bool windowsUser, int port, string message)
        {
            // The third case connects with a wrong password yet expects success, because the
            // server accepts the Windows user; the second case, with no password, expects refusal
            // while this is off.
            _server.AcceptsWindowsUser = windowsUser;
            Configuration.Instance.ActiveUser = new NetworkCredential(user, password, "CORP");
            string result = Configuration.Instance.Connect(new Uri("http://localhost:" + port + "/tfs/"));
            if (message == null)
            {
                Assert.Null(result);
                Assert.Single(Configuration.Instance.Collections);
            }
            else
            {
                Assert.Contains(message, result);
                Assert.Empty(Configuration.Instance.Collections);
            }
        }

        // The iteration tree, and the backlogs of each template, by rank, or their bugs.
        [Theory]
        [InlineData("Agile", "Sprint 1,Sprint 2", "Sign out,Log in", "Profile,Search", "Crash on login", "Typo")]
        [InlineData("Scrum", "Release 1", "Cart,Checkout", "Wishlist", "Wrong total", "Slow page")]
        public void Backlogs_OfEachTemplate_ListOpenItemsByRank(string project, string tree,
            string iterationItems, string productItems, string iterationBugs, string productBugs)
        {
            IProjectCollection pc = Open(project);
            // Only top-level nodes are listed, so Scrum shows "Release 1" rather than its sprints.
            Assert.Equal(tree, string.Join(",", pc.Iterations.Select(i => i.Name)));
            Assert.Equal(Sprint(project), pc.ActiveIteration.Path);
            // Looking up the project name itself returns the same root object, not a copy.
            Assert.Same(pc.RootIteration, pc.FindIteration(project));
            // For Agile, "Old login" (Closed) and "Crash on login" (a Bug) are left out, and Sign
            // out precedes Log in by rank.
            Assert.Equal(iterationItems, Titles(pc.GetIterationBacklog()));
            Assert.Equal(productItems, Titles(pc.GetProductBacklog()));
            Assert.All(pc.GetIterationBacklog(), i => Assert.Same(pc.ActiveIteration, i.Iteration));

            // With bugs shown, both backlogs are expected to list only bugs. IsShowBugs lives on
            // the shared singleton, so the finally block turns it off again for later tests.
            Configuration.Instance.IsShowBugs = true;
            try
            {
                Assert.Equal(iterationBugs, Titles(pc.GetIterationBacklog()));
                Assert.Equal(productBugs, Titles(pc.GetProductBacklog()));
            }
            finally
            {
                Configuration.Instance.IsShowBugs = false;
            }
        }

        // The description and acceptance criteria of each template and of a bug, plain
        // text encoded, empty fields empty.
        [Theory]
        [InlineData("Agile", "Log in", "<pre style='word-wrap:break-word;font-family:sans-serif';>Users sign in &amp; out.</pre>", "")]
        [InlineData("Scrum", "Checkout", "<p>Pay</p>", "<ul><li>Paid</li></ul>")]
        [InlineData("Scrum", "Cart", "", "")]
        [InlineData("Scrum", "Wrong total", "<p>Add two</p>", "")]
        [InlineData("Agile", "Typo", "", "")]
        public void Description_IsHtml_ForEachTemplateAndForBugs(string project, string title, string description, string criteria)
        {
            IProjectCollection pc = Open(project);
            Configuration.Instance.IsShowBugs = title == "Wrong total" || title == "Typo";
            try
            {
                IWorkItemDescriptor item = Item(pc, title);
                Assert.Equal(description, item.DescriptionHtml);
                Assert.Equal(criteria, item.AcceptanceCriteriaHtml);
            }
            finally
            {
                Configuration.Instance.IsShowBugs = false;
            }
        }

        // An item's tasks in the three columns, removed ones hidden.
        [Theory]
        [InlineData("Agile", "Design form", "Code form", "Review form", "Remaining Work: 4", "Remaining Work: 3")]
        [InlineData("Scrum", "Add button", "Call bank", "Write receipt", "Remaining Work: 2", "Remaining Work: 5")]
        public void ItemTasks_FillTheThreeColumns(string project,
            string notStarted, string inProgress, string completed, string notStartedTotal, string inProgressTotal)
        {
            IProjectCollection pc = Open(project);
            List<TaskItem> tasks;
            TaskContainer board = TestSetup.Board(pc, Item(pc, Story(project)), out tasks);
            Assert.Equal(new[] { notStarted }, board.NotStartedTasks.Tasks.Select(t => t.Title));
            Assert.Equal(new[] { inProgress }, board.InProgressTasks.Tasks.Select(t => t.Title));
            Assert.Equal(new[] { completed }, board.CompletedTasks.Tasks.Select(t => t.Title));
            Assert.Equal(notStartedTotal, board.NotStartedTasks.ShortInfo);
            Assert.Equal(inProgressTotal, board.InProgressTasks.ShortInfo);
            // Only Scrum seeds a removed task; it is expected in the task list as Completed and
            // IsRemoved, even though the completed column shows only "Write receipt".
            Assert.Equal(project == "Scrum", tasks.Any(t => t.IsRemoved && t.State == TaskState.Completed));
        }

        // An in-progress task last changed days ago is stale; one changed now is not.
        [Theory]
        [InlineData("Agile", "Code form")]
        [InlineData("Scrum", "Call bank")]
        public void InProgressTask_ChangedDaysAgo_ReadsStale(string project, string taskTitle)
        {
            IProjectCollection pc = Open(project);
            // A task seeded just now has no short info.
            Assert.Null(new TaskItem(Task(Item(pc, Story(project)), taskTitle)).ShortInfo);

            DateTime changed = DateTime.Today.AddDays(-14);
            // The stored WorkItem is edited and saved directly, so the change reaches the server
            // without the model; the task is then loaded again to see it.
            WorkItem stored = _items[taskTitle];
            stored.Fields["Changed Date"].Value = changed;
            stored.Save();
            var task = new TaskItem(Task(Item(pc, Story(project)), taskTitle));
            Assert.True(WeekManager.Instance.GetWorkingDays(changed) > 2);
            // For example, if GetWorkingDays returns 10 for that date, ShortInfo is expected to
            // read "10 days stale".
            Assert.Equal(WeekManager.Instance.GetWorkingDays(changed) + " days stale", task.ShortInfo);
        }

        // A move each template allows (saved with its state) and one it refuses.
        [Theory]
        [InlineData("Agile", "Code form", TaskState.Completed, true, "Closed", "Completed")]
        [InlineData("Agile", "Code form", TaskState.NotStarted, false, "Active", "New")]
        [InlineData("Scrum", "Add button", TaskState.InProgress, true, "In Progress", "Work started")]
        [InlineData("Scrum", "Add button", TaskState.Completed, false, "To Do", "New task")]
        public void MovingATask_FollowsTheTemplatesRules(string project, string taskTitle,
            TaskState target, bool allowed, string state, string reason)
        {
            IProjectCollection pc = Open(project);
            List<TaskItem> tasks;
            TaskContainer board = TestSetup.Board(pc, Item(pc, Story(project)), out tasks);
            TaskItem task = tasks.Single(t => t.Title == taskTitle);
            // Picks the one column whose State matches the target; Single throws if none or more
            // than one match.
            TaskGroupItem column = new[] { board.NotStartedTasks, board.InProgressTasks, board.CompletedTasks }.Single(c => c.State == target);
            // Agile lets Code form close and refuses moving it back to not started; Scrum lets Add
            // button start but refuses jumping from To Do straight to Done.
            Assert.Equal(allowed, column.CanAcceptTask(task));
            if (allowed)
            {
                // As TaskItem.ApplyChanges saves a transition.
                task.Descriptor.TaskState = task.TransitionTarget;
                Assert.True(task.Descriptor.Save());
            }

            // Loaded afresh, so the assertions check what the server stored, not the object that
            // was changed.
            IWorkItemDescriptor saved = Task(Item(pc, Story(project)), taskTitle);
            Assert.Equal(new[] { state, reason }, new[] { saved.State, saved.Reason });
            // After a refusal the stored TaskState is expected to still match the column the task
            // started in.
            Assert.Equal(allowed ? target : task.State, saved.TaskState);
            if (target == TaskState.Completed && allowed)
            {
                // Completing Code form is expected to clear its seeded remaining work of 3 to 0.
                Assert.Equal(0f, saved.RemainingWork);
            }
        }

        // Progress of an in-progress task saved and read back; a refused value is dropped.
        [Theory]
        [InlineData("Agile", "Code form")]
        [InlineData("Scrum", "Call bank")]
        public void Progress_IsSavedAndReadBack(string project, string taskTitle)
        {
            IProjectCollection pc = Open(project);
            IWorkItemDescriptor task = Task(Item(pc, Story(project)), taskTitle);
            task.RemainingWork = 1.5f;
            task.AssignedTo = "Bob Jones";
            task.Activity = "Testing";
            // Agile reports completed hours and Scrum a blocked state, so each branch runs for one
            // template only.
            if (task.HasCompletedHours)
            {
                task.CompletedWork = 6f;
            }
            if (task.HasBlockedState)
            {
                task.IsTaskBlocked = true;
            }
            Assert.True(task.Save());

            var saved = new TaskItem(Task(Item(pc, Story(project)), taskTitle));
            Assert.Equal(new object[] { 1.5f, "Bob Jones", "Testing", TaskState.InProgress },
                new object[] { saved.RemainingWork, saved.AssignedTo, saved.Activity, saved.State });
            // Scrum has no Completed Work field, so 0 is expected there.
            Assert.Equal(task.HasCompletedHours ? 6f : 0f, saved.CompletedWork);
            Assert.Equal(task.HasBlockedState, saved.IsBlocked);
            Assert.Equal(project == "Scrum", task.HasBlockedState);
            // Saving is expected to stamp the change time within the last minute.
            Assert.InRange(saved.Descriptor.ChangedDate, DateTime.Now.AddMinutes(-1), DateTime.Now);

            // An activity the server does not know is refused and undone.
            task.Activity = "Juggling";
            // "Juggling" is not among the allowed activities, so Save fails and the value goes
            // back to the last saved "Testing".
            Assert.False(task.Save());
            Assert.Equal("Testing", task.Activity);
        }

        // A new task saved and linked as the item's child; an empty title is refused.
        [Theory]
        [InlineData("Agile")]
        [InlineData("Scrum")]
        public void NewTask_IsSavedAndLinked_UnlessItsTitleIsEmpty(string project)
        {
            IProjectCollection pc = Open(project);
            // Built directly rather than through TestSetup.Board because this test needs no filled
            // columns.
            var board = new TaskContainer(Item(pc, Story(project)), new IterationNodeItem(pc.ActiveIteration, null, null));
            IWorkItemDescriptor untitled = board.NotStartedTasks.CreateNewTask().Descriptor;
            untitled.Title = "";
            Assert.False(untitled.Save());
            // An Id of 0 shows the refused task never reached the server.
            Assert.Equal(0, untitled.Id);

            TaskItem task = board.NotStartedTasks.CreateNewTask();
            Assert.Equal(TaskState.NotStarted, task.State);
            task.Descriptor.Title = "Write docs";
            Assert.True(task.Descriptor.Save());
            // The server gives the new task a nonzero Id once it is saved.
            Assert.NotEqual(0, task.Descriptor.Id);

            // As TaskContainer does once the new task is saved.
            IWorkItemDescriptor item = Item(pc, Story(project));
            // Linking is a separate step: the parent, loaded afresh, gets the child and is saved
            // itself, and only then does GetLinkedTasks return the new task.
            item.AddChild(task.Descriptor);
            Assert.True(item.Save());
            IWorkItemDescriptor saved = Task(Item(pc, Story(project)), "Write docs");
            Assert.Equal(task.Descriptor.Id, saved.Id);
            Assert.Equal(TaskState.NotStarted, saved.TaskState);
            // The new task is expected in the active iteration, as the store query shows.
            Assert.Contains("Write docs", TasksIn(pc, pc.ActiveIteration.Path));
        }

        // Removing a task in each template.
        [Theory]
        [InlineData("Agile", "Design form", "Closed", "Cut")]
        [InlineData("Scrum", "Add button", "Removed", "Removed from the backlog")]
        public void RemovedTask_IsSavedAsRemoved_AndHidden(string project, string taskTitle, string state, string reason)
        {
            IProjectCollection pc = Open(project);
            IWorkItemDescriptor task = Task(Item(pc, Story(project)), taskTitle);
            // Agile removes a task as Closed with Reason "Cut", Scrum as Removed; both are
            // expected to end with no remaining work.
            Assert.True(task.CanRemoveTask);
            task.RemoveTask();
            Assert.True(task.Save());

            List<TaskItem> tasks;
            TaskContainer board = TestSetup.Board(pc, Item(pc, Story(project)), out tasks);
            TaskItem removed = tasks.Single(t => t.Title == taskTitle);
            Assert.Equal(new object[] { state, reason, 0f, true }, new object[] { removed.Descriptor.State, removed.Descriptor.Reason, removed.RemainingWork, removed.IsRemoved });
            Assert.Equal(TaskState.Completed, removed.State);
            // A removed task counts as Completed, yet it is expected to be absent from the
            // completed column.
            Assert.DoesNotContain(removed, board.CompletedTasks.Tasks);
        }

        // An item moved to another iteration takes its active tasks or all of them along.
        [Theory]
        [InlineData(true, "Code form,Design form")]
        [InlineData(false, "Code form,Design form,Review form")]
        public void MovedItem_TakesActiveOrAllTasksAlong(bool active, string moved)
        {
            IProjectCollection pc = Open("Agile");
            IWorkItemDescriptor item = Item(pc, "Log in");
            IIterationDescriptor target = pc.FindIteration(@"Agile\Sprint 2");

            // As TaskContainer saves a dropped item: its iteration, then its tasks.
            item.Iteration = target;
            Assert.True(item.Save());
            // With active true, Review form (Closed) stays behind; with false, all three tasks
            // move.
            item.SetLinkedTasksIteration(active, target);

            pc.ActiveIteration = target;
            // In Sprint 2, "Log in" (rank 2.0) is now listed before "Profile" (3.0).
            Assert.Equal("Log in,Profile", Titles(pc.GetIterationBacklog()));
            Assert.Equal(moved, TasksIn(pc, target.Path));
        }

        // The burndown of an iteration from revisions saved over several days.
        [Fact]
        public void Burndown_SumsTheRemainingWorkOfEachDay()
        {
            // Remaining work by day: 8, 6 on day 1, 2 on day 3 and 0 after the end; 4, then 0 on day 2.
            DateTime start = DateTime.Today.AddDays(-20);
            // Sprint 2 has no other tasks, so the burndown sums only these two; the Changed Date
            // given at creation dates their first revision.
            Add(_agile, "Task", "Plan", "Sprint 2", "State", "Active", "Remaining Work", 8.0, "Changed Date", start);
            Add(_agile, "Task", "Test", "Sprint 2", "State", "Active", "Remaining Work", 4.0, "Changed Date", start);
            // Plan goes 8, 6 on day 1, 2 on day 3 and 0 on day 6; Test goes 4, then 0 on day 2.
            Revise(_items["Plan"], start.AddDays(1), 6.0, start.AddDays(3), 2.0, start.AddDays(6), 0.0);
            Revise(_items["Test"], start.AddDays(2), 0.0);

            IProjectCollection pc = Open("Agile", @"Agile\Sprint 2");
            var node = new IterationNodeItem(pc.ActiveIteration, null, null);
            // The node wraps pc.ActiveIteration; the test expects its Start and End to bound the
            // days GetActiveIterationBurndown returns.
            node.End = start.AddDays(4);
            node.Start = start;
            // Day by day: 8+4=12, 6+4=10, 6+0=6, 2+0=2, 2+0=2. Plan's drop to 0 on day 6 falls
            // after End and is not counted.
            Assert.Equal(new[] { 12f, 10f, 6f, 2f, 2f }, pc.GetActiveIterationBurndown());
            // The start date is expected to be the date of the earliest revision.
            Assert.Equal(start, pc.ActiveIteration.CalculatedStartDate);
        }

        /// <summary>
        /// Each pair of date and remaining work is saved on its own, giving the item one revision
        /// per change for the burndown to read.
        /// </summary>
        private static void Revise(WorkItem item, params object[] changes)
        {
            for (int i = 0; i < changes.Length; i += 2)
            {
                item.Fields["Changed Date"].Value = changes[i];
                item.Fields["Remaining Work"].Value = changes[i + 1];
                item.Save();
            }
        }
    }
}
