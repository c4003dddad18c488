/*
 * Wraps one team project collection of a Team Foundation Server. The constructor resolves the
 * collection from its catalog node, lists its team projects and obtains the work item store.
 * Setting ActiveProject looks the project up in that store and rebuilds the process template and
 * iteration tree, so it must happen before FindIteration, backlog or burndown calls. Those calls
 * also read ActiveIteration, which the caller assigns. Backlogs are delegated to the recognized
 * template, while the burndown is computed here from the revision history of the iteration's
 * tasks, summed per day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Server;
using ScrumBoard.Model.TFS.ProjectTemplate;

namespace ScrumBoard.Model.TFS {
  //this class represents one collection from the Team Foundation Server
  class ProjectCollection : IProjectCollection {
    public string ActiveProject {
      get {
        if (_activeProject == null)
          return "";
        return _activeProject.Name;
      }
      set {
        // Template and iterations are recomputed on every assignment, but a previously assigned
        // ActiveIteration is left as it was.
        _activeProject = _store.Projects[value];
        UpdateTemplate();
        UpdateIterations();
      }
    }
    public IProjectTemplate ProjectTemplate { get; private set; }
    public IEnumerable<IIterationDescriptor> Iterations {
      get;
      private set;
    }
    public IIterationDescriptor RootIteration {
      get;
      private set;
    }
    public WorkItemStore Store {
      get {
        return _store;
      }
    }
    public IEnumerable<string> SelectedProjects {
      get;
      set;
    }
    public IEnumerable<string> Users {
      get {
        // This is enumerated lazily, so each pass over Users reads the allowed values of the
        // Assigned To field again.
        foreach( var user in _store.FieldDefinitions["Assigned To"].AllowedValues )
          yield return (string)user;
      }
    }
    public IEnumerable<string> Activities {
      get {
        foreach( var activity in _store.FieldDefinitions["Activity"].AllowedValues )
          yield return (string)activity;
      }
    }
    public IIterationDescriptor ActiveIteration { get; set; }
    public string Name {
      get {
        return _collection.Name;
      }
    }
    public string Server { get; private set; }
    public IEnumerable<string> Projects {
      get {
        return from node in _projects select node.Resource.DisplayName;
      }
    }

    //constructor
    public ProjectCollection( TfsConfigurationServer server, CatalogNode collectionNode ) {
      _server = server;
      Server = _server.Name;
      // The catalog node holds the collection's InstanceId as text, which is turned into a Guid to
      // fetch the collection. Passing false to QueryChildren lists only direct team project
      // children.
      Guid collectionId = new Guid( collectionNode.Resource.Properties["InstanceId"] );
      _collection = server.GetTeamProjectCollection( collectionId );
      _projects = collectionNode.QueryChildren( new[] { CatalogResourceTypes.TeamProject }, false, CatalogQueryOptions.None );
      _store = _collection.GetService<WorkItemStore>();
    }
    //update project template
    private void UpdateTemplate() {
      if( _activeProject != null )
        this.ProjectTemplate = TemplateFactory.RecognizeTemplate( _activeProject.WorkItemTypes );
    }
    //update iterations
    private void UpdateIterations() {
      if( _activeProject != null ) {
        var iterations = new List<IterationDescriptor>();
        // Only top-level iteration nodes become descriptors here; FindIterationRecursively reaches
        // deeper levels through each descriptor's Children.
        foreach( Node node in _activeProject.IterationRootNodes )
          iterations.Add( new IterationDescriptor(node) );
        Iterations = iterations;
        RootIteration = new RootIterationDescriptor( _activeProject );
      }
    }
    //get the users list
    private IEnumerable<string> GetUserList() {
      var service = _collection.GetService<IGroupSecurityService2>();
      // Looks up the project's Contributors group with expanded membership, then resolves its
      // member SIDs to display names. It returns null, not an empty sequence, when the group is
      // missing or has no members.
      Identity identity = service.ReadIdentity( SearchFactor.AccountName,
        String.Format( "[{0}]\\Contributors", _activeProject.Name ), QueryMembership.Expanded );
      if( identity != null && identity.Members.Count() > 0 ) {
        Identity[] users = service.ReadIdentities( SearchFactor.Sid,
          identity.Members, QueryMembership.None );
        return from user in users select user.DisplayName;
      }
      return null;
    }
    //the recursive search
    private IIterationDescriptor FindIterationRecursively( IEnumerable<IIterationDescriptor> iterations, string path ) {
      foreach( var iteration in iterations ) {
        if( iteration.Path == path )
          return iteration;
        var result = FindIterationRecursively( iteration.Children, path );
        if( result != null )
          return result;
      }
      return null;
    }
    //find iteration by path
    public IIterationDescriptor FindIteration( string path ) {
      var result = FindIterationRecursively( Iterations, path );
      // The root is checked only after the whole tree misses. RootIteration and Iterations stay
      // null until ActiveProject is set, so this needs an active project.
      if( result == null && RootIteration.Path == path )
        return RootIteration;
      return result;
    }
    //get backlog
    private IEnumerable<IWorkItemDescriptor> GetBacklog( bool iteration ) {
      // The show-bugs setting and the active iteration path go to both template queries; the flag
      // only picks which query runs.
      WorkItemCollection backlog = iteration ? ProjectTemplate.GetIterationBacklog(
          Store, ActiveProject, ActiveIteration.Path, Configuration.Instance.IsShowBugs )
        : ProjectTemplate.GetProductBacklog(
          Store, ActiveProject, ActiveIteration.Path, Configuration.Instance.IsShowBugs );
      if( backlog == null )
        return null;
      var result = new List<WorkItemDescriptor>();
      foreach( WorkItem item in backlog )
        result.Add( new WorkItemDescriptor( item, this ) );
      return result;
    }
    //product backlog
    public IEnumerable<IWorkItemDescriptor> GetProductBacklog() {
      return GetBacklog( false );
    }
    //iteration backlog
    public IEnumerable<IWorkItemDescriptor> GetIterationBacklog() {
      return GetBacklog( true );
    }
    //one of the most naive burndown implementations ever
    public float[] GetActiveIterationBurndown() {
      WorkItemCollection iterationBurndown = null;
      try {
        // Project and iteration are passed as the @project and @iteration parameters rather than
        // pasted into the query text. Any exception from the query makes the method return null.
        var context = new Dictionary<string, object>();
        context.Add( "project", ActiveProject );
        context.Add( "iteration", ActiveIteration.Path );
        iterationBurndown = Store.Query( 
          "Select [Remaining Work], [Changed Date] " +
              "From WorkItems " +
              "Where [Work Item Type] = 'Task' AND [Team Project] = @project AND [Iteration Path] = @iteration",
            context );
      } catch(Exception) {
        return null;
      }
      return CalculateBurndown( iterationBurndown );
    }
    private float[] CalculateBurndown( WorkItemCollection workItems ) {
      if( ActiveIteration.EndDate == null )
        return null;
      var burndown = new SortedDictionary<DateTime, float>();
      foreach( WorkItem item in workItems ) {
        //calculate burndown for one workitem
        var itemBurndown = new List<Tuple<DateTime, float>>();
        float lastState = 0;
        // Revisions are walked in order, and only the date part of Changed Date counts. A revision
        // past the iteration end stops the walk, and a missing Remaining Work counts as 0. A later
        // revision on the same day replaces the earlier one, so each day keeps its last value.
        foreach( Revision revision in item.Revisions ) {
          var changedDate = revision.Fields["Changed Date"].Value;
          if( changedDate != null ) {
            var changedDateDateOnly = ((DateTime)changedDate).Date;
            //end of iteration reached
            if( changedDateDateOnly > ActiveIteration.EndDate )
              break;
            var remaining = revision.Fields["Remaining Work"].Value;
            lastState = (float)(double)(remaining ?? 0.0);
            //check for other revisions with the same date
            if( itemBurndown.Count != 0 && itemBurndown.Last().Item1 == changedDateDateOnly )
              itemBurndown.Remove( itemBurndown.Last() );
            itemBurndown.Add( new Tuple<DateTime, float>( changedDateDateOnly, lastState ) );
          }

        }
        if( itemBurndown.Count == 0 )
          continue;
        //fill weekend with last value
        for( int i = 1; i < itemBurndown.Count; i++ ) {
          // Gaps are filled one day at a time, because Count grows and the inserted day becomes
          // the predecessor on the next pass. For example, Mon 8 then Thu 5 gains Tue 8 and Wed 8.
          DateTime nextDate = itemBurndown[i - 1].Item1.AddDays( 1 );
          if( itemBurndown[i].Item1 != nextDate )
            itemBurndown.Insert( i, new Tuple<DateTime, float>( nextDate, itemBurndown[i-1].Item2 ) );
        }
        //fill to the end of iteration / today date
        DateTime fillDate = itemBurndown.Last().Item1.AddDays( 1 );
        float lastValue = itemBurndown.Last().Item2;
        // The item's last value is carried up to today or the iteration end, whichever is earlier.
        // Nothing is added when the last entry already reaches that day.
        for( DateTime it = fillDate ; it <= ( DateTime.Today < ActiveIteration.EndDate.Value ? DateTime.Today : ActiveIteration.EndDate.Value ); it = it.AddDays( 1 ) ) {
          itemBurndown.Add( new Tuple<DateTime, float>( it, lastValue ) );
        }
        /* it is important that this code is after the previous code block with LINQ Last()
         * in contrary to it can crash (this previously happened with last iteration story)!!!
         * this condition removes any revisions before iteration start date */
        foreach( var state in itemBurndown )
          if( burndown.ContainsKey( state.Item1 ) )
            burndown[state.Item1] += state.Item2;
          else if( ActiveIteration.StartDate == null || ActiveIteration.StartDate.Value <= state.Item1 )
            burndown.Add( state.Item1, state.Item2 ); 
      }
      // Here burndown holds each day's remaining work summed across items, leaving out days before
      // StartDate. For example, task A with Mon 8, Wed 4 and task B with Tue 6, with today Wed and
      // end Fri, give [8, 14, 10].
      if( burndown.Count == 0 )
        return null;
      // The earliest summed day becomes CalculatedStartDate, and the returned array is in date
      // order from that day.
      ActiveIteration.CalculatedStartDate = burndown.Keys.First();
      return burndown.Values.ToArray();
    }
    //field members
    TfsConfigurationServer _server;
    TfsTeamProjectCollection _collection;
    System.Collections.ObjectModel.ReadOnlyCollection<CatalogNode> _projects;
    WorkItemStore _store;
    /// <summary>
    /// Null until ActiveProject is first set; until then ActiveProject returns an empty name and
    /// UpdateTemplate and UpdateIterations do nothing.
    /// </summary>
    Project _activeProject;
  }
}
