/*
 * A TreeView subclass that adds no members of its own.
 */
using System.Windows.Forms;

namespace TestGwd
{
    class MyTreeView : TreeView
    {
    }
}
