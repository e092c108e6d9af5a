using System;

namespace DravoTec.WinForms.Annotation
{
    /// <summary>
    /// Provides data for annotation object events.
    /// </summary>
    public class AnnotationEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the AnnotationObject related to the event.
        /// </summary>
        public AnnotationObject Object { get { return mObject; } }
        AnnotationObject mObject;

        internal AnnotationEventArgs(AnnotationObject obj)
        {
            // Stored without a null check, so Object returns whatever was passed.
            mObject = obj;
        }
    }

    /// <summary>
    /// Provides data for annotation command events.
    /// </summary>
    public sealed class AnnotationCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets whether the command is handled or not. If it is <code>true</code> then the internal command handler will not handle it. The default value is <code>false</code>
        /// </summary>
        public bool Handled { get { return isHandled; } set { isHandled = value; } }
        internal bool isHandled;

        /// <summary>
        /// Gets the command ID.
        /// </summary>
        public int ID { get { return mID; } }
        int mID;

        /// <summary>
        /// Only this assembly creates these; subscribers can read ID but change only Handled.
        /// </summary>
        internal AnnotationCommandEventArgs(int id)
        {
            mID = id;
            // Each command starts unhandled, so the internal handler runs unless a subscriber sets
            // Handled to true.
            isHandled = false;
        }
    }
}
