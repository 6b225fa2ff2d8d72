/*
 * Event data carrying the INode an event refers to, exposed read-only through Node.
 */
using System;

namespace Syromex.iTunes
{
    public partial class NodeEventArgs : EventArgs
	{
        INode node;
        
        public NodeEventArgs(INode node)
		{
            this.node = node;
		}

        public INode Node
        {
            get
            {
                return node;
            }
        }
	}
}
