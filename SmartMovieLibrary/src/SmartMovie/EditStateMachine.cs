/*
 * Holds the mouse-driven edit state of a timeline editor: where a press started (point, time,
 * track, clip and the MouseDownClipIn flag), where a drag points to, a selection flag and the
 * current EditStates value. EditState raises EditStateChangeEvent only when the assigned value
 * differs from the current one. SwitchToNextState moves the clip trim and move sequences forward
 * one step at a time: an adjust area goes to its wait-for-move state, and a wait-for-move state
 * goes to its adjusting or moving state. Reset returns to selectionRect, which is also the
 * starting state.
 */
using System.Windows;

namespace SmartMovie
{
    public class EditStateMachine
    {
        private double _mouseDownTime;
        private double _mouseToTime;
        private uint _mouseDownTrackIndex;
        private uint _mouseToTrackIndex;
        private uint _mouseMoveToTrackIndex;
        private Point _mouseDownPoint;
        private bool _selected;
        private bool _isMouseInTrimRegion;
        private uint _mouseDownClipIndex;
        private bool _mouseDownClipIn;

        public delegate void EditStateChangeEventHandler();
        public event EditStateChangeEventHandler EditStateChangeEvent;

        public Point MouseDownPoint
        {
            get
            {
                return _mouseDownPoint;
            }
            set
            {
                _mouseDownPoint = value;
            }

        }

        public double MouseDownTime
        {
            get
            {
                return _mouseDownTime;
            }
            set
            {
                _mouseDownTime = value;
            }

        }

        public double MouseToTime
        {
            get
            {
                return _mouseToTime;
            }

            set
            {
                _mouseToTime = value;
            }
        }

        public uint MouseDownTrackIndex
        {
            get
            {
                return _mouseDownTrackIndex;
            }
            set
            {
                _mouseDownTrackIndex = value;
            }
        }

        public uint MouseToTrackIndex
        {
            get
            {
                return _mouseToTrackIndex;
            }
            set
            {
                _mouseToTrackIndex = value;
            }
        }

        public uint MouseMoveToTrackIndex
        {
            get
            {
                return _mouseMoveToTrackIndex;
            }
            set
            {
                _mouseMoveToTrackIndex = value;
            }
        }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
            }
        }

        public bool IsMouseInTrimRegion
        {
            get
            {
                return _isMouseInTrimRegion;
            }
            set
            {
                _isMouseInTrimRegion = value;
            }
        }

        public uint MouseDownClipIndex
        {
            get
            {
                return _mouseDownClipIndex;
            }

            set
            {
                _mouseDownClipIndex = value;
            }
        }

        public bool MouseDownClipIn
        {
            get
            {
                return _mouseDownClipIn;
            }
            set
            {
                _mouseDownClipIn = value;
            }
        }

        /// <summary>
        /// Starting state, and the state Reset assigns.
        /// </summary>
        EditStates _editState = EditStates.selectionRect;
        public EditStates EditState
        {
            get
            {
                return _editState;
            }
            set
            {
                // Assigning the current value again does nothing, so handlers run once per real
                // change; calling Reset while already in selectionRect raises no event.
                if (value != _editState)
                {
                    _editState = value;
                    OnEditStateChanged();
                }
            }
        }

        void OnEditStateChanged()
        {
            // With no subscribers the event field is null, and invoking it would throw a
            // NullReferenceException.
            if (EditStateChangeEvent != null)
            {
                EditStateChangeEvent();
            }
        }

        /// <summary>
        /// True for the three wait-for-move states, which are the states that SwitchToNextState
        /// turns into the states checked by IsStateMoving.
        /// </summary>
        public bool IsStateWaiting
        {
            get
            {
                if (_editState == EditStates.clipAdjustWaitForMoveRight
                    || _editState == EditStates.clipAdjustWaitForMoveLeft
                    || _editState == EditStates.clipWaitForMove)
                {
                    return true;
                }
                return false;
            }

        }
        /// <summary>
        /// True for the three states that SwitchToNextState reaches from the waiting states;
        /// nothing in this class leaves them except Reset or a direct assignment.
        /// </summary>
        public bool IsStateMoving
        {
            get
            {
                if (_editState == EditStates.clipAdjustingLeft
                    || _editState == EditStates.clipAdjustingRight
                    || _editState == EditStates.clipMoving)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsStateWaitingOrMoving
        {
            get
            {
                return (IsStateWaiting || IsStateMoving);
            }
        }


        public void Reset() { EditState = EditStates.selectionRect; }


        /// <summary>
        /// Each step goes through the EditState setter, so each real transition raises the event.
        /// For example, starting from clipAdjustAreaLeft, a first call gives
        /// clipAdjustWaitForMoveLeft and a second gives clipAdjustingLeft. Further calls leave
        /// clipAdjustingLeft unchanged and raise no event, as do calls in selectionRect or
        /// clipMoving.
        /// </summary>
        public void SwitchToNextState()
        {
            switch (EditState)
            {
                case EditStates.clipAdjustAreaRight:
                    EditState = EditStates.clipAdjustWaitForMoveRight;
                    break;
                case EditStates.clipAdjustAreaLeft:
                    EditState = EditStates.clipAdjustWaitForMoveLeft;
                    break;
                case EditStates.clipAdjustWaitForMoveLeft:
                    EditState = EditStates.clipAdjustingLeft;
                    break;
                case EditStates.clipAdjustWaitForMoveRight:
                    EditState = EditStates.clipAdjustingRight;
                    break;
                case EditStates.clipWaitForMove:
                    EditState = EditStates.clipMoving;
                    break;
                default:
                    break;
            }
        }
    }
}
