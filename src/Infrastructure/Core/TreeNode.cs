using System.Collections.Generic;

namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// One node of a tree built from tree rows, with its child nodes.
    /// </summary>
    public class TreeNode<T>
    {
        public T Node { get; set; }

        public IEnumerable<TreeNode<T>> Children { get; set; }
    }
}
