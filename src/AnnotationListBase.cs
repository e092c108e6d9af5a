using System;

using SoftwareFX.WinForms.Internal;
using System.Drawing;

namespace DravoTec.WinForms.Annotation
{
    // Base list class.
    public abstract class AnnotationListBase : TraceableCollection<AnnotationObject>, IDisposable
    {
        #region Properties
        // Gets or sets the owning annotations reference.
        internal virtual Annotations Annotations
        {
            // May be null when the list was built without an owner. InsertItem hands this same
            // reference to SetOwner.
            get
            {
                // Return reference.
                return m_Reference;
            }
            // Changing the owner does not update items already in the list. Only items inserted
            // afterwards get the new value through InsertItem.
            set
            {
                // Save reference.
                m_Reference = value;
            }
        }
        #endregion

        #region Constructors & Destructors
        // Constructor
        protected AnnotationListBase(Annotations annotations)
        {
            // Save reference.
            m_Reference = annotations;
        }
        #endregion

        #region IDisposable
        // Disposes of an instance of this class.
        void IDisposable.Dispose()
        {
            // Loop on annotations.
            foreach (AnnotationObject item in this.Items)
                if (item is IDisposable)
                    ((IDisposable)item).Dispose();
        }
        #endregion

        #region Methods
        // Removes the element at the specified index of the list.
        protected override void RemoveItem(int index)
        {
            // Clear its selected state
            this.Items[index].ApplySelectedState(false);

            // remove it
            base.RemoveItem(index);

            // mark as dirty
            isModified = true;
        }

        // Inserts an element into the list at the specified index.
        protected override void InsertItem(int index, AnnotationObject item)
        {
            // Save it
            base.InsertItem(index, item);

            // Attach it
            if (item != null)
                item.SetOwner(m_Reference);

            // mark as dirty
            isModified = true;
        }

        // Removes all elements from the list.
        protected override void ClearItems()
        {
            // Clear it
            base.ClearItems();

            // mark as dirty
            isModified = true;
        }

        // Identify the object (if any) under the specified coords
        public AnnotationObject HitTest(Point ptMouse, ref HitFlag lpwHitState)
        {
            // Walk backwards, top z-order first
            for (int iPos = this.Count - 1; iPos >= 0; iPos--)
            {
                // Get it
                AnnotationObject objAnnotation = this[iPos];

                // Hit ?
                if ((lpwHitState = objAnnotation.HitTestPixels(ptMouse)) > 0)
                    return objAnnotation;
            }

            // Nope
            return null;
        }
        #endregion

        #region Members

        #region Private
        // Locals
        private Annotations		m_Reference = null;
        /// <summary>
        /// Set by every insert, remove and clear, including clearing an already empty list. Nothing
        /// in this class resets it, so whoever reads it must clear it.
        /// </summary>
        internal bool			isModified	= false;
        #endregion

        #endregion
    }
}
