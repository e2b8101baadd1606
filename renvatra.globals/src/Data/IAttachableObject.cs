/*
 * Object bound to one IRecord by Attach and released by Detach.
 */
namespace RENVATRA.Data
{
    public interface IAttachableObject
    {
        bool IsAttached { get; }
        IRecord Record { get; }

        void Attach(IRecord record);
		void Detach();
    }  
}
