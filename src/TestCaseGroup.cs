/*
 * Holds a group's child items, which can be groups or leaf cases, in the order they were added,
 * and sums their step counts recursively. The path/name constructor makes sure the group's folder
 * exists under path.
 */
using System.Collections.Generic;

namespace TestGwd
{
    class TestCaseGroup:TestCaseItem
    {
        protected List<TestCaseItem> items = new List<TestCaseItem>();


        public TestCaseGroup()
        {

        }

        public TestCaseGroup(string path, string name)
        {
            setPath(path);
            setName(name);
            if (!System.IO.Directory.Exists(path + "\\" + name))
            {
                System.IO.Directory.CreateDirectory(path + "\\" + name);
            }
        }

        public List<TestCaseItem> getItems()
        {
            return items;
        }

        public void addItem(TestCaseItem item)
        {
            items.Add(item);
        }


        /// <summary>
        /// Example: a group with one case of 3 steps and a subgroup whose cases have 2 and 4 steps
        /// gives 3 + 6 = 9.
        /// </summary>
        public int getSteps()
        {
            int total = 0;
            foreach(TestCaseItem child in items)
            {
                if(child is TestCaseGroup)
                    total += ((TestCaseGroup)child).getSteps();
                else
                    total += child.getStepCount();
            }
            return total;
        }


        


    }
}
