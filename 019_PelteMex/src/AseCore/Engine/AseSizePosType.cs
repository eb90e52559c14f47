/*
 * Declares the size and position members that scripted actions can call on a geometric AseType,
 * all as virtual members whose base bodies do nothing. Getters return zero or a freshly built
 * AsePosition, AseSize or AseRectangle, while setters and methods discard their arguments. A
 * subclass that overrides nothing therefore reports zero sizes and ignores every change. Each
 * overload is a separate virtual member, so overriding one leaves the others unchanged.
 */
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
    [ActionAttr(null, "SizePositionClass_this_DescriptionKey", ActionCategory.SizePosition)]
    public class AseSizePosType : AseType
    {
        /// <summary>
        /// The base getter reports 0 and the setter discards the value. A C# override of only one
        /// accessor keeps the base version of the other, so a subclass holding real coordinates
        /// must override both.
        /// </summary>
        public virtual double Xpos
        {
            [ActionAttr("GetXpos_DescriptionKey")]
            [ActionParam("GetXpos_object_desc")]
            get { return 0; }
            [ActionAttr("SetXpos_DescriptionKey")]
            [ActionParam("SetXpos_object_desc")]
            [param: ActionParam("SetXpos_value_desc")]
            set { }
        }

        /// <summary>
        /// Has the same zero-and-discard base behaviour as Xpos.
        /// </summary>
        public virtual double Ypos
        {
            [ActionAttr("GetYpos_DescriptionKey")]
            [ActionParam("GetYpos_object_desc")]
            get { return 0; }
            [ActionAttr("SetYpos_DescriptionKey")]
            [ActionParam("SetYpos_object_desc")]
            [param: ActionParam("SetYpos_value_desc")]
            set { }
        }

        /// <summary>
        /// Has the same zero-and-discard base behaviour as Xpos.
        /// </summary>
        public virtual double Width
        {
            [ActionAttr("GetWidth_DescriptionKey")]
            [ActionParam("GetWidth_object_desc")]
            get { return 0; }
            [ActionAttr("SetWidth_DescriptionKey")]
            [ActionParam("SetWidth_object_desc")]
            [param: ActionParam("SetWidth_value_desc")]
            set { }
        }

        /// <summary>
        /// Has the same zero-and-discard base behaviour as Xpos.
        /// </summary>
        public virtual double Height
        {
            [ActionAttr("GetHeight_DescriptionKey")]
            [ActionParam("GetHeight_object_desc")]
            get { return 0; }
            [ActionAttr("SetHeight_DescriptionKey")]
            [ActionParam("SetHeight_object_desc")]
            [param: ActionParam("SetHeight_value_desc")]
            set { }
        }

        /// <summary>
        /// The getter builds a new AsePosition on each call, so changes to the returned object
        /// never reach this one, and two reads never return the same instance.
        /// </summary>
        public virtual AsePosition Position
        {
            [ActionAttr("GetPosition_DescriptionKey")]
            [ActionParam("GetPosition_object_desc")]
            get { return new AsePosition(); }
            [ActionAttr("SetPosition2_DescriptionKey")]
            [ActionParam("SetPosition2_object_desc")]
            [param: ActionParam("SetPosition2_value_desc")]
            set { }
        }

        /// <summary>
        /// Follows the same fresh-instance rule as Position, with a new AseSize on each read.
        /// </summary>
        public virtual AseSize Size
        {
            [ActionAttr("GetSize_DescriptionKey")]
            [ActionParam("GetSize_object_desc")]
            get { return new AseSize(); }
            [ActionAttr("SetSize2_DescriptionKey")]
            [ActionParam("SetSize2_object_desc")]
            [param: ActionParam("SetSize2_value_desc")]
            set { }
        }

        /// <summary>
        /// Follows the same fresh-instance rule as Position, with a new AseRectangle on each read.
        /// </summary>
        public virtual AseRectangle Rectangle
        {
            [ActionAttr("GetRectangle_DescriptionKey")]
            [ActionParam("GetRectangle_object_desc")]
            get { return new AseRectangle(); }
            [ActionAttr("SetRectangle2_DescriptionKey")]
            [ActionParam("SetRectangle2_object_desc")]
            [param: ActionParam("SetRectangle2_value_desc")]
            set { }
        }

        /// <summary>
        /// A no-op in the base. It does not call the Xpos or Ypos setters, so overriding only those
        /// setters leaves this call doing nothing.
        /// </summary>
        [ActionAttr(ActionFlags.Default, "SetPosition3_DescriptionKey")]
        [ActionParam("SetPosition3_object_desc")]
        public virtual void SetPosition(
            [ActionParam("SetPosition3_x_desc")] double x,
            [ActionParam("SetPosition3_y_desc")] double y)
        {
            // Empty base implementation
        }

        /// <summary>
        /// This overload is independent of the AsePosition overload below, and each one must be
        /// overridden on its own.
        /// </summary>
        [ActionAttr(ActionFlags.Default, "MovePosition3_DescriptionKey")]
        [ActionParam("MovePosition3_object_desc")]
        public virtual void MovePosition(
            [ActionParam("MovePosition3_x_desc")] double x,
            [ActionParam("MovePosition3_y_desc")] double y)
        {
            // Empty base implementation
        }

        /// <summary>
        /// The base ignores value and does not forward to the two-number overload.
        /// </summary>
        [ActionAttr("MovePosition2_DescriptionKey")]
        [ActionParam("MovePosition2_object_desc")]
        public virtual void MovePosition(
            [ActionParam("MovePosition2_value_desc")] AsePosition value)
        {
            // Empty base implementation
        }

        /// <summary>
        /// A no-op in the base; it does not call the Width or Height setters.
        /// </summary>
        [ActionAttr(ActionFlags.Default, "SetSize3_DescriptionKey")]
        [ActionParam("SetSize3_object_desc")]
        public virtual void SetSize(
            [ActionParam("SetSize3_width_desc")] double width,
            [ActionParam("SetSize3_height_desc")] double height)
        {
            // Empty base implementation
        }

        /// <summary>
        /// As with MovePosition, the two ChangeSize overloads are independent of each other.
        /// </summary>
        [ActionAttr(ActionFlags.Default, "ChangeSize3_DescriptionKey")]
        [ActionParam("ChangeSize3_object_desc")]
        public virtual void ChangeSize(
            [ActionParam("ChangeSize3_width_desc")] double width,
            [ActionParam("ChangeSize3_height_desc")] double height)
        {
            // Empty base implementation
        }

        /// <summary>
        /// The base ignores value.
        /// </summary>
        [ActionAttr("ChangeSize2_DescriptionKey")]
        [ActionParam("ChangeSize2_object_desc")]
        public virtual void ChangeSize(
            [ActionParam("ChangeSize2_value_desc")] AseSize value)
        {
            // Empty base implementation
        }

        /// <summary>
        /// A no-op in the base; it does not forward to SetPosition, SetSize or the Rectangle
        /// setter.
        /// </summary>
        [ActionAttr(ActionFlags.Default, "SetRectangle5_DescriptionKey")]
        [ActionParam("SetRectangle5_object_desc")]
        public virtual void SetRectangle(
            [ActionParam("SetRectangle5_x_desc")] double x,
            [ActionParam("SetRectangle5_y_desc")] double y,
            [ActionParam("SetRectangle5_width_desc")] double width,
            [ActionParam("SetRectangle5_height_desc")] double height)
        {
            // Empty base implementation
        }
    }
}
