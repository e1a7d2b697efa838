/*
 * Ties provider events to the commit of one ORM object's transaction. The constructor requires the
 * object to be joined in a transaction already. It picks a command name from the object's state
 * and subscribes to the transaction's BeginCommit. That handler raises the provider's OnExecuting,
 * rolls the transaction back if a handler cancels, and then subscribes to EndCommit, which raises
 * OnExecuted. The comment subclass changes only the executed arguments.
 */
using System;
using Nolics.ORMapper.Base;
using Telerik.Cms.Engine.Data.Providers;

namespace Telerik.Cms.Engine.Data
{
    /// <summary>
    /// Responsible for notifying the main provider that an element will either by created, updated or
    /// deleted by invoking them before the actual commit of the transaction, and when the commit ends.
    /// </summary>
    internal class EventExecuteController
    {
        protected Guid itemId;
        protected Type itemType;
        protected IOdbClass odb;

        protected string commandName;

        DefaultProvider provider;

        public EventExecuteController(DefaultProvider provider, IOdbClass odb, Guid itemId, Type itemType, string objName)
        {
            Transaction odbTran = odb.CurrentTransaction;
            if (odbTran == null)
            {
                throw new InvalidOperationException("An object must be joined in transaction");
            }

            this.provider = provider;
            this.odb = odb;
            this.itemId = itemId;
            this.itemType = itemType;

            // The command name is the state's verb plus objName. For example, a New object with
            // objName "Comment" gives "CreateComment", and any state other than New or Deleted
            // counts as an update.
            switch (odb.CurrentState)
            {
                case OdbObjectStates.New:
                    {
                        this.commandName = "Create" + objName;
                        break;
                    }
                case OdbObjectStates.Deleted:
                    {
                        this.commandName = "Delete" + objName;
                        break;
                    }
                default:
                    {
                        this.commandName = "Update" + objName;
                        break;
                    }
            }

            // Nothing is raised here; both events fire only when this transaction commits.
            odbTran.BeginCommit += new EventHandler(tran_BeginCommit);
        }

        private void tran_BeginCommit(object sender, EventArgs e)
        {
            Transaction tran = (Transaction)sender;

            Telerik.ExecutingEventArgs args = CreateExecutingEventArgs();

            provider.OnExecuting(args);

            if (args.Cancel)
            {
                tran.Rollback();
            }

            // EndCommit is subscribed only after OnExecuting and any rollback have run, so
            // OnExecuted always follows OnExecuting for the same commit.
            tran.EndCommit += new EventHandler(tran_EndCommit);
        }

        private void tran_EndCommit(object sender, EventArgs e)
        {
            provider.OnExecuted(CreateExecutedEventArgs());
        }

        protected virtual Telerik.ExecutingEventArgs CreateExecutingEventArgs()
        {
            return new Telerik.ExecutingEventArgs(commandName, odb);
        }

        protected virtual Telerik.ExecutedEventArgs CreateExecutedEventArgs()
        {
            return new Telerik.ExecutedEventArgs(commandName, itemId, itemType, odb);
        }

        public IOdbClass Odb
        {
            get { return odb; }
        }
    }

    internal class CommentEventExecuteControler : EventExecuteController
    {

        public CommentEventExecuteControler(DefaultProvider provider, Comment comment)
            : base(provider, comment, comment.ID, typeof(IComment), "Comment") 
        { 
            
        }

        /// <summary>
        /// Adds the comment's CntID and the object itself, cast to IComment, to the executed event.
        /// </summary>
        protected override ExecutedEventArgs  CreateExecutedEventArgs()
        {
            return new CommentExecutedEventArgs(commandName, itemId, ((Comment)odb).CntID, itemType, (IComment)odb);
        }
    }

}
