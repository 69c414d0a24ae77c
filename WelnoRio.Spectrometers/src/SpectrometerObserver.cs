/*
 * Holds a Sequence reference and the subscription handle for one spectrometer: Subscribe keeps the
 * IDisposable the spectrometer returns, and Unsubscribe disposes it if one is set. All three
 * observer callbacks do nothing.
 */
using WelnoRio.Base;
using System;

namespace WelnoRio.Spectrometers
{
    public class SpectrometerObserver : IObserver<Spectrometer>
    {
        public Sequence CurrentSequence;
        private IDisposable Unsubscriber;

        public SpectrometerObserver(ref Sequence se)
        {
            CurrentSequence = se;
        }

        public virtual void Subscribe(Spectrometer spectrometer) { Unsubscriber = spectrometer.Subscribe(this); }
        public virtual void Unsubscribe() { if (Unsubscriber != null) { Unsubscriber.Dispose(); } }


    #region IObserver<Spectrometer> Members

    public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(Spectrometer value)
        {
        }
        #endregion
    }
}
