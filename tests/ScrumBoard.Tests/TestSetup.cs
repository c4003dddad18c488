using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ScrumBoard.Model;
using ScrumBoard.ViewModel;
using Xunit;

// Configuration is a process-wide singleton, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScrumBoard.Tests
{
    static class TestSetup
    {
        /// <summary>
        /// Points the configuration file (ApplicationData) at a fresh folder before first use.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ScrumBoardTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        /// <summary>
        /// The task board of an item, filled the way TaskContainer fills it once its tasks load.
        /// </summary>
        internal static TaskContainer Board(IProjectCollection pc, IWorkItemDescriptor item, out List<TaskItem> tasks)
        {
            var board = new TaskContainer(item, new IterationNodeItem(pc.ActiveIteration, null, null));
            tasks = item.GetLinkedTasks().Select(t => new TaskItem(t)).ToList();
            board.NotStartedTasks.SetTasks(tasks);
            board.InProgressTasks.SetTasks(tasks);
            board.CompletedTasks.SetTasks(tasks);
            return board;
        }
    }
}
