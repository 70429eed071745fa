/*
 * Holds the mutable data describing one Revit element: its id, insertion point, host element,
 * facing and hand orientation vectors and a rotation value. Every field has a public getter and
 * setter, and the two constructors fill either the first three fields or all six.
 */
using Autodesk.Revit.DB;

namespace JalmeNia.Revit.Extentions.Forms
{
    public class SelectedElementsInfo
    {
        private ElementId _id;
        private XYZ _insertionPoint;
        private Autodesk.Revit.DB.Element _host;
        private XYZ _facingOrientation;
        private XYZ _handOrientation;
        private double _rotation;


        public XYZ HandOrientation { get => _handOrientation; set => _handOrientation = value; }

        public XYZ FacingOrientation { get => _facingOrientation; set => _facingOrientation = value; }

        public double Rotation { get => _rotation; set => _rotation = value; }

        public Autodesk.Revit.DB.Element Host
        {
            get { return _host; }
            set { _host = value; }
        }

        /// <summary>
        /// Leaves FacingOrientation and HandOrientation null and Rotation 0 until they are assigned
        /// through their properties.
        /// </summary>
        public SelectedElementsInfo(ElementId id, XYZ insertionPoint, Autodesk.Revit.DB.Element host)
        {
            _id = id;
            _insertionPoint = insertionPoint;
            _host = host;
        }

        /// <summary>
        /// The arguments run facing, rotation, hand orientation, which is not the order the
        /// properties are declared in, so positional calls need care.
        /// </summary>
        public SelectedElementsInfo(ElementId id, XYZ insertionPoint, Autodesk.Revit.DB.Element host, XYZ facing, double rotation, XYZ handOrientation)
        {
            this._id = id;
            this._insertionPoint = insertionPoint;
            this._host = host;
            this._facingOrientation = facing;
            this._rotation = rotation;
            this._handOrientation = handOrientation;
        }
        public XYZ InsertionPoint
        {
            get { return _insertionPoint; }
            set { _insertionPoint = value; }
        }

        public ElementId Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
