/*
 * Bundles Revit element identifiers for a category, a type and optionally a family with a preview
 * bitmap into one mutable object. Every value is set through a constructor and can be replaced
 * later through its property.
 */
using Autodesk.Revit.DB;
using System.Drawing;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    public class TreeNodeTagInfo
    {
        #region Fields

        private ElementId _categoryId;
        private Bitmap _previewImage;
        private ElementId _typeId;
        /// <summary>
        /// Stays null after the three-argument constructor, because nothing else assigns it.
        /// </summary>
        private ElementId _familyId;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Not derived from PreviewImage; nothing here sets it, so callers must keep it consistent
        /// with the image.
        /// </summary>
        public bool NoImage { get; set; }

        #endregion Properties

        #region Constructors

        public TreeNodeTagInfo(ElementId catId, ElementId typeId, Bitmap image)
        {
            _categoryId = catId;
            _typeId = typeId;
            _previewImage = image;
        }

        /// <summary>
        /// Argument order is category, family, type, so swapping famId and typeId compiles but
        /// mixes them up.
        /// </summary>
        public TreeNodeTagInfo(ElementId catId, ElementId famId, ElementId typeId, Bitmap image)
        {
            _categoryId = catId;
            _typeId = typeId;
            _familyId = famId;
            _previewImage = image;
        }

        #endregion Constructors

        #region Properties

        public ElementId TypeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }

        public ElementId FamilyId
        {
            get { return _familyId; }
            set { _familyId = value; }
        }

        /// <summary>
        /// Holds the caller's Bitmap reference without copying or disposing it.
        /// </summary>
        public Bitmap PreviewImage
        {
            get { return _previewImage; }
            set { _previewImage = value; }
        }

        public ElementId CategoryId
        {
            get { return _categoryId; }
            set { _categoryId = value; }
        }

        #endregion Properties
    }
}
