using System;
using System.Windows;
using System.Windows.Input;
using ReflectionStudio.Core.Events;

namespace WPFExcelReport.Events
{
    /// <summary>
    /// Shows the wait cursor over owner and the message as status while the operation runs.
    /// </summary>
    public class LongOperation : IDisposable
    {
        private readonly FrameworkElement owner;
        private readonly Cursor cursor;
        private readonly string message;

        public LongOperation(FrameworkElement owner, string message)
        {
            this.owner = owner;
            this.message = message;
            cursor = owner.Cursor;
            owner.Cursor = Cursors.Wait;
            EventDispatcher.Instance.RaiseStatus(message, StatusEventType.Start);
        }

        public void Dispose()
        {
            owner.Cursor = cursor;
            EventDispatcher.Instance.RaiseStatus(message, StatusEventType.End);
        }
    }
}
