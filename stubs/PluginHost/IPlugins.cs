// Stand-in for the host program's plug-in interface (the host is not rebuilt): the five members
// that a plug-in such as WordpressPublishPlugin.RunPlugin implements.
namespace SoukeyPlugins
{
    using System.Data;

    public interface IPlugins
    {
        void PublishData(DataTable d);
        string GetCookie(string str);
        DataTable TransData(DataTable d);
        void Config();
        string GetVerifyCode(string s, string s1);
    }
}
