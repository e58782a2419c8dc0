/*
 * Holds one test case: its name, owning group, selection flag, run status and the XML step
 * elements read from its file. Status changes are broadcast through the shared EventManager. load
 * replaces the step list, and getList and getStepCount then expose it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace TestGwd
{
    class TestCaseItem
    {
        private String          name;
        private String          path;
        private TestCaseGroup   parent;
        private bool            select;
        /// <summary>
        /// Every item starts unrun until setStatus is called.
        /// </summary>
        private int             status = TestCaseRoot.STATUS_NONE;
        private List<XElement>  list = new List<XElement>();

        public TestCaseItem()
        {
        }

        public TestCaseItem(string name)
        {
            setName(name);
        }

        public String getName()
        {
            return name;
        }

        public void setName(String name)
        {
            this.name = name;
        }

        public void setPath(String path)
        {
            this.path = path;
        }

        public TestCaseGroup getParent()
        {
            return parent;
        }

        public void setParent(TestCaseGroup parent)
        {
            this.parent = parent;
        }

        public bool getSelect()
        {
            return select;
        }

        public void setSelect(bool select)
        {
            this.select = select;
        }

        public int getStatus()
        {
            return status;
        }

        /// <summary>
        /// Listeners get this item as oldValue and the new status as newValue.
        /// </summary>
        public void setStatus(int status)
        {
            this.status = status;
            // The event is fired after the assignment, so a listener that calls getStatus on the
            // passed item already sees the new value.
            EventManager.INSTANCE.firePropertyChange(EventManager.TEST_CASE_STATUS_CHANGED, this, status);
        }

        public List<XElement> getList()
        {
            // Returns the live list itself, so a caller's changes alter this item's steps.
            return list;
        }

        public int getStepCount()
        {
            return list.Count;
        }

        /// <summary>
        /// Each child element of the root of the file path\name is one step. Line numbers are
        /// kept for the fail report.
        /// </summary>
        public void load(string path, string name)
        {
            // The list is cleared before the existence check, so an item whose file is absent ends
            // with zero steps rather than its old ones.
            list.Clear();

            String filePath = path + "\\" + name;
            if (!System.IO.File.Exists(filePath))
            {
                Console.Write(filePath + " is not exist");
                return;
            }

            XDocument doc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            list.AddRange(doc.Root.Elements());
        }
    }
}
