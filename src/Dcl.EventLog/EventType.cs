namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>Determines whether the event message type is error, warning or informational.</summary>
    public enum EventType
    {
        /// <summary>Event message refers to an error.</summary>
        Error,
        /// <summary>Event message refers to a warning.</summary>
        Warning,
        /// <summary>Event message is informational.</summary>
        Information
    }
}
