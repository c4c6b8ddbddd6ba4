using SmartMovie;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SmartMovie
{
    #region #Draging
    // ***----------------------------------------------------------------------***
    // DRAGING

    public delegate void CanDragEventHandler(object sender, CanDragEventArgs e);

    public delegate void DraggingEventHandler(object sender, DraggingEventArgs e);

    #region DragFlags enum
    /// <summary>
    /// Bit flags for how a control prepares a drag.
    /// </summary>
    [Flags]
    public enum DragFlags
    {
        None = 0x0000, // none

        Enable = 0x0001, // enable dragging

        PresetData = 0x0010, // provide data when control is asked to prepare a dragdrop operation

        PresetFeedbackRoot = 0x0020, // provide non-changing root element for feedback when control is asked to prepare a dragdrop operation
        PresetFeedbackChild = 0x0040, // provide changing child elements for use as feedback, based on the dragged items, when control is asked to prepare a dragdrop operation

        // RepositionSelf & CopySelf are mutually exclusive, so you should never
        // do this -- (RepositionSelf | CopySelf)
        RepositionSelf = 0x0100, // when preparing a drag, the selected items are affected via the drag operation
        CopySelf = 0x0200, // when preparing a drag, the selected items are affected via the drag operation

        /// <summary>
        /// DefaultPresetReposCopySelf sets both RepositionSelf and CopySelf, which the note above
        /// says must not be combined.
        /// </summary>
        DefaultPreset = Enable | PresetFeedbackRoot | PresetData,
        DefaultPresetReposSelf = DefaultPreset | RepositionSelf,
        DefaultPresetReposCopySelf = DefaultPreset | RepositionSelf | CopySelf
    }
    #endregion
    #endregion

    #region #Dropping
    // ***----------------------------------------------------------------------***
    // DROPPING = DropAcceptDescription

    public delegate void CanDropEventHandler(object sender, DropEventArgs e);

    public delegate void DroppedEventHandler(object sender, DropEventArgs e);

    /// <summary>
    /// Not marked [Flags], although Child and BesideChild are bitwise unions.
    /// </summary>
    public enum DropFlags
    {
        None = 0x0000,

        OntoRoot = 0x0001,

        OntoChild = 0x0100,

        LeftHandChild = 0x1000,
        RightHandChild = 0x2000,
        AboveChild = 0x4000,
        BelowChild = 0x8000,

        BesideChild = LeftHandChild | RightHandChild | AboveChild | BelowChild,
        /// <summary>
        /// Includes every Child bit, so it is a superset of BesideChild.
        /// </summary>
        Child = OntoChild | AboveChild | BelowChild | BesideChild
    }

    /// <summary>
    /// The values match the same-named DragFlags bits.
    /// </summary>
    public enum ControlDropFlags
    {
        None = 0x0000, // none
        PresetFeedbackChild = 0x0040, // provide changing child elements for use as feedback, based on the dragged items, when control is asked to prepare a dragdrop operation
        UseElementAdoner = 0x0080, // use an element adorner for feedback
    }
    #endregion
}
