/*
 * Typed ArrayList for event messages. Each instance registers with the object tracker when it is
 * built, and any failure in Add goes to the shared exception helper.
 */
namespace DRAVEVIO.Robotics.Dcl
{
    internal class EventList : System.Collections.ArrayList
    {
        public EventList()
        {
            DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this); 
        }


       
        public int Add(EventMessage msg)
        {
            int index = 0;
            try
            {
                index = base.Add(msg);
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "Add", e);
            }
            return index;
        }

    }

}
