/*
 * Holds one camera's display settings as a value type whose setters record each change and can
 * announce it. Every mutator first copies the whole struct into the static Previous, sets
 * ChangedField, stores the value, and then, if this instance's DoUpdate is set and Update is not
 * null, calls the shared Update delegate with the camera ID and the changed field. Update and
 * Previous are static, so all instances share one callback, and Previous holds only the latest
 * change made on any instance.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Drawing;

namespace ValviDor.Windows.Forms
{
    public struct CameraSetup
    {
        /// <summary>
        /// Callback shape for change notices: which camera changed and which group of settings
        /// changed.
        /// </summary>
        public delegate void UpdateFunc(int cameraID, CameraSetupField field);

        private bool _border;
        public int CameraID;
        private bool _enable;
        private int _priority;
        private Rectangle _inRect;
        private Rectangle _outRect;
        private bool _mirror;
        private bool _flip;

        public CameraSetupField ChangedField;
        /// <summary>
        /// Defaults to false, so a default-constructed setup changes silently until a caller turns
        /// it on.
        /// </summary>
        public bool DoUpdate;

        /// <summary>
        /// One callback shared by all instances; while it is null no notices are sent, even when
        /// DoUpdate is true.
        /// </summary>
        public static UpdateFunc Update;
        /// <summary>
        /// Struct copy of the instance as it stood just before the latest change; every mutator
        /// overwrites it.
        /// </summary>
        public static CameraSetup Previous;

        /// <summary>
        /// Stores both rectangles, then clamps the output size so it never exceeds the input size;
        /// the output position is not clamped. Example: in 640x480 and out 800x300 give out
        /// 640x300. One Coordinates notice follows.
        /// </summary>
        public void Coordinates(Rectangle inRect, Rectangle outRect)
        {
            Previous = this;
            ChangedField = CameraSetupField.Coordinates;
            if (!_inRect.Equals(inRect))
            {
                _inRect = inRect;
            }

            if (!_outRect.Equals(outRect))
            {
                _outRect = outRect;
            }

            if (_outRect.Width > _inRect.Width)
            {
                _outRect.Width = _inRect.Width;
            }

            if (_outRect.Height > _inRect.Height)
            {
                _outRect.Height = _inRect.Height;
            }

            if (DoUpdate && Update != null)
            {
                Update(CameraID, CameraSetupField.Coordinates);
            }
        }

        public void Rotation(bool mirror, bool flip)
        {
            Previous = this;
            // Mirror and flip share the Mirror field code, so a change to flip alone is also
            // reported as Mirror.
            ChangedField = CameraSetupField.Mirror;
            if (!_mirror.Equals(mirror))
            {
                _mirror = mirror;
            }

            if (!_flip.Equals(flip))
            {
                _flip = flip;
            }

            if (DoUpdate && Update != null)
            {
                Update(CameraID, CameraSetupField.Mirror);
            }
        }

        /// <summary>
        /// The InRect and OutRect setters report a Coordinates change but keep the value as set,
        /// without the clamping of Coordinates; Flip and Mirror go through Rotation.
        /// </summary>
        public Rectangle InRect
        {
            get { return _inRect; }
            set
            {
                Previous = this;
                ChangedField = CameraSetupField.Coordinates;
                _inRect = value;
                if (DoUpdate && Update != null)
                {
                    Update(CameraID, CameraSetupField.Coordinates);
                }
            }
        }

        public Rectangle OutRect
        {
            get { return _outRect; }
            set
            {
                Previous = this;
                ChangedField = CameraSetupField.Coordinates;
                _outRect = value;
                if (DoUpdate && Update != null)
                {
                    Update(CameraID, CameraSetupField.Coordinates);
                }
            }
        }

        public bool Enable
        {
            get { return _enable; }
            set
            {
                Previous = this;
                ChangedField = CameraSetupField.Enable;
                _enable = value;
                if (DoUpdate && Update != null)
                {
                    Update(CameraID, CameraSetupField.Enable);
                }
            }
        }

        public int Priority
        {
            get { return _priority; }
            set
            {
                Previous = this;
                ChangedField = CameraSetupField.Priority;
                _priority = value;
                if (DoUpdate && Update != null)
                {
                    Update(CameraID, CameraSetupField.Priority);
                }
            }
        }

        public bool Flip
        {
            get { return _flip; }
            set { Rotation(_mirror, value); }
        }

        public bool Mirror
        {
            get { return _mirror; }
            set { Rotation(value, _flip); }
        }

        public bool Border
        {
            get { return _border; }
            set
            {
                Previous = this;
                ChangedField = CameraSetupField.Border;
                _border = value;
                if (DoUpdate && Update != null)
                {
                    Update(CameraID, CameraSetupField.Border);
                }
            }
        }

        /// <summary>
        /// Each assignment goes through a notifying mutator, so with DoUpdate set the copy raises
        /// five notices, and Previous ends as the state before the final Coordinates step. CameraID
        /// is copied first so those notices carry the source's ID. DoUpdate is not copied.
        /// </summary>
        public void Copy(CameraSetup src)
        {
            CameraID = src.CameraID;
            Enable = src.Enable;
            Border = src.Border;
            Rotation(src.Mirror, src.Flip);
            Priority = src.Priority;
            Coordinates(src.InRect, src.OutRect);
        }
    }
}
