/*
 * Plain data holders for an alert's title, message and optional completion callback, plus a
 * subclass that also carries the exception being reported.
 */
namespace NorriNo.Toolkit
{
    using System;

    public class AlertNotification
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public Action OnCompleted { get; set; }
    }

    public class ExceptionNotification : AlertNotification
    {
        public ExceptionNotification(Exception ex)
        {
            Exception = ex;
        }

        public Exception Exception { get; set; }
    }
}
