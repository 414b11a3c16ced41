/*
 * The results a handler hands back to the client's browser: Model for the page script, and
 * Continue, true unless the handler stops the request.
 */
using AutoRobo.ClientLib.PageServices;

namespace AutoRobo.ClientLib.PageHooks.Views
{
    public abstract class ViewResult : IResult
    {
        public object Model { get; set; }
        public bool Continue { get; set; } = true;
    }

    public class DefaultView : ViewResult { }

    public class EmptyResult : ViewResult { }

    public class RegisterResultView : ViewResult { }

    public class RegisterEmailResultView : ViewResult { }
}
