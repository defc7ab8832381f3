/*
 * Holds the scale, translation and rotation of a view as bindable values, starting at scale 1 and
 * zero offsets, which means no transform. Each setter stores the value and raises PropertyChanged
 * with the name taken from a lambda, so the notified name follows a renamed property.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using MR.Gestures;

namespace Evtetro.WMS.Native
{
    /// <summary>
    /// Transform of a gesture-driven view. The gesture hooks do nothing here; subclasses react to
    /// the gestures they care about.
    /// </summary>
    public class TransformViewModel : INotifyPropertyChanged
    {
        double _scale = 1;
        double _translationX;
        double _translationY;
        double _rotation;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Scale
        {
            get { return _scale; }
            // Raises the event even when the value is unchanged.
            set { _scale = value; NotifyPropertyChanged(() => Scale); }
        }

        public double TranslationX
        {
            get { return _translationX; }
            set { _translationX = value; NotifyPropertyChanged(() => TranslationX); }
        }

        public double TranslationY
        {
            get { return _translationY; }
            set { _translationY = value; NotifyPropertyChanged(() => TranslationY); }
        }

        public double Rotation
        {
            get { return _rotation; }
            set { _rotation = value; NotifyPropertyChanged(() => Rotation); }
        }

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The cast needs a body that is a direct member access, such as () => Scale. Any other
            // body throws InvalidCastException.
            var name = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected virtual void OnTapped(TapEventArgs e)
        {
        }

        protected virtual void OnDoubleTapped(TapEventArgs e)
        {
        }

        protected virtual void OnSwiped(SwipeEventArgs e)
        {
        }

        protected virtual void OnRotating(RotateEventArgs e)
        {
        }

        protected virtual void OnRotated(RotateEventArgs e)
        {
        }
    }
}
