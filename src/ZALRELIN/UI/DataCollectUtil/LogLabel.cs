/*
 * Labels for log entries; Connect_Details is the only member, value 0.
 */
namespace ZALRELIN.UI.DataCollectUtil
{
    public enum LogLabel
    {
        Connect_Details,//连接详细信息 

    }
}
