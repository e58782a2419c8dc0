/*
 * Rebuilds the test tree from a folder's meta.xml and defines the status codes used elsewhere.
 * Each group element becomes a subfolder of its parent's path, and each item is loaded from its
 * group's folder.
 */
using System;
using System.Xml;

namespace TestGwd
{
    class TestCaseRoot:TestCaseGroup
    {
        public const int STATUS_NONE = 0;
        public const int STATUS_FAIL = -1;
        public const int STATUS_RUNNING = 1;
        public const int STATUS_CANCEL = 2;
        public const int STATUS_SUCCESS = 3;

        private String          path;

        public TestCaseRoot(string path, string name): base(path,name)
        {
            
        }

        public TestCaseRoot()
        {
        }

        /// <summary>
        /// Clears the old items first, so loading again replaces the tree instead of appending to
        /// it. A missing file or a root element other than meta leaves the tree empty.
        /// </summary>
        public void load(string path)
        {
            if(items.Count != 0)
                items.Clear();

            this.path = path;

            String filePath = path + "\\" + "meta.xml";
            if (!System.IO.File.Exists(filePath))
            {
                Console.Write(filePath + " is not exist");
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);

            XmlNode metaElement = doc.DocumentElement;
            if (!metaElement.Name.Equals("meta"))
            {
                Console.Write("Invalid meta xml");
                return;
            }

            createTree(this, metaElement, path);
        }


        /// <summary>
        /// Child nodes other than group and item elements, such as other tags or comments, are
        /// skipped.
        /// </summary>
        private void createTree(TestCaseGroup parentGroup, XmlNode parentElement, string path)
        {
            foreach (XmlNode currentElement in parentElement.ChildNodes)
            {
                if (currentElement.Name.Equals("group")) {
                    TestCaseGroup childGroup = new TestCaseGroup(path, currentElement.Attributes["name"].Value);
                    parentGroup.addItem(childGroup);
                    // Children of a group are read with the group's name added to the path.
                    // Example: group B inside A under test reads its items from test\A\B.
                    createTree(childGroup, currentElement, (path + "\\" + childGroup.getName()));
                }
                else if (currentElement.Name.Equals("item"))
                {
                    TestCaseItem childItem = new TestCaseItem(currentElement.Attributes["name"].Value);
                    childItem.setParent(parentGroup);
                    parentGroup.addItem(childItem);
                    childItem.setPath(path);
                    childItem.load(path, currentElement.Attributes["name"].Value);
                }
            }
        }
    }
}
