/*
 * Holds one registered action's identity and metadata: owner manager, name, description,
 * prototype, UID, categories and ActionFlags, a caller-supplied data tag and an optional overload
 * group. The constructor fixes these values and they are exposed read-only, except IsFavorite.
 * Categories turns the stored flags into display strings through CategoryConverter on every read.
 */
using PelteMex.AseActionCommon;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PelteMex.AseActions
{
    [SuppressMessage("Microsoft.Maintainability", "CA1501")]
    public class AseAction
    {
        protected AseActionManager _owner;
        protected string _name;
        protected string _description;
        protected string _prototype;
        protected string _uid;
        protected object _dataTag;
        protected ActionCategory _categories;
        protected ActionFlags _flags;        

        //-----portion of an Overload group-----------------
        protected internal AseActionGroup _group;
        //--------------------------

        //---accessors---------------------	
        public AseActionManager ActionManager { get { return _owner; } }

        public string Name { get { return _name; } }

        public string Description { get { return _description; } }

        public string Prototype { get { return _prototype; } }

        public string UID { get { return _uid; } }

        public ActionFlags Flags { get { return _flags; } }

        //programmer's reference to whatever they want
        public object DataTag { get { return _dataTag; } }

        public AseActionGroup Group { get { return _group; } }

        /// <summary>
        /// True only once _group has been assigned, which code in this assembly or a derived class
        /// must do.
        /// </summary>
        public bool IsPrimaryAction { get { return _group != null; } }

        public ActionCategory CategoryFlags { get { return _categories; } }

        public bool IsFavorite { get; set; }

        protected List<string> _tags = new List<string>();

        //constructor
        private AseAction() { }

        public AseAction(AseActionManager owner, string name, string description,
         string prototype, string uid, ActionCategory categories, ActionFlags flags, object dataTag)
        {
            _owner = owner; _name = name; _description = description;
            _prototype = prototype; _uid = uid; _categories = categories;
            _flags = flags; _dataTag = dataTag; _tags = new List<string>();
        }

        /// <summary>
        /// Builds a new array on each read and returns null when none of the set flags carries a
        /// CategoryAttr; for example, a zero flag value always gives null.
        /// </summary>
        public string[] Categories { get { return CategoryConverter.ToStringArray(_categories); } }
    }
}
