/*
 * The client's browser, over the csExWB control.
 */
namespace AutoRobo.Core
{
    public class MyBrowser : csExWB.cEXWB
    {
    }
}
