/*
 * Stores a reference to the caller's observer list rather than a copy, so Dispose edits that same
 * shared list.
 */
using System;
using System.Collections.Generic;

namespace WelnoRio.Spectrometers
{
    /// <summary>
    /// Returned by Spectrometer.Subscribe; disposing it removes the observer from the list.
    /// </summary>
    public class SpectrometerObserverUnsubscriber : IDisposable
    {
        private readonly List<IObserver<Spectrometer>> m_observers;
        private readonly IObserver<Spectrometer> m_observer;

        public SpectrometerObserverUnsubscriber(List<IObserver<Spectrometer>> observers, IObserver<Spectrometer> observer)
        {
            m_observers = observers;
            m_observer = observer;
        }

        public void Dispose()
        {
            // A null list makes this a no-op; Remove drops only the first match, and repeated
            // Dispose calls do nothing more.
            m_observers?.Remove(m_observer);
        }
    }
}
