/*
 * Declares a contract for reporting status text, with an optional busy flag, plus messages and
 * errors.
 */
namespace MapHelpers
{
    public interface IStatus
    {
        void Status(string sMsg);
        void Status(string sMsg, bool bBusy);
        void Message(string sMsg);
        void Error(string sErr);
    }//...interface
}
