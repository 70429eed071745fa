using System;
using System.Collections.Generic;
using System.Drawing;

namespace Ac.AppApi.Models.Menu
{
    /// <summary>
    /// The docked menu of an add-in: groups of commands.
    /// </summary>
    [Serializable]
    public class DocableMenu
    {
        public List<DocableMenuGroup> MenuGroups { get; } = new List<DocableMenuGroup>();
    }

    [Serializable]
    public class DocableMenuGroup
    {
        public MenuGroupDefinition Definition { get; } = new MenuGroupDefinition();
        public List<DockableMenuItem> MenuItems { get; } = new List<DockableMenuItem>();
    }

    [Serializable]
    public class MenuGroupDefinition
    {
        /// <summary>
        /// Caption of the group.
        /// </summary>
        public string Text { get; set; }
    }

    /// <summary>
    /// A command of the docked menu: the class className of the assembly at assemblyPath.
    /// </summary>
    [Serializable]
    public class DockableMenuItem
    {
        public DockableMenuItem(string name, string text, string assemblyPath, string className, Bitmap image)
        {
            Name = name;
            Text = text;
            AssemblyPath = assemblyPath;
            ClassName = className;
            Image = image;
        }

        public string Name { get; }
        public string Text { get; }
        public string AssemblyPath { get; }
        public string ClassName { get; }
        public Bitmap Image { get; }
    }
}
