/*
 * The client's page services that the handlers are called through and the identity of the
 * signed-in user, found through ServiceLocator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.Expando;
using AutoRobo.ClientLib.PageHooks;

namespace AutoRobo.ClientLib.PageServices
{
    public interface IResult
    {
        object Model { get; set; }
        bool Continue { get; set; }
    }

    public interface IRequest
    {
        string Url { get; }
        FakeHttpContext HttpContext { get; }
    }

    public interface IRequestHandler
    {
        IResult HandleRequest(IRequest req);
    }

    public interface IRequestProcessor
    {
        /// <summary>
        /// Process takes the event object that Program.Call fills from the Key=Value arguments.
        /// </summary>
        IResult Process(FakeHttpContext context, IExpando expando);
    }

    public class MockUser
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public bool IsActiveMail { get; set; }
    }

    public interface ICustomIdentity
    {
        string UserId { get; }
        string Ticket { get; }
        MockUser MockUser { get; }
    }

    /// <summary>
    /// Holds one service for each type key. Register replaces any earlier service, and nothing is
    /// ever removed.
    /// </summary>
    public class ServiceLocator
    {
        public static readonly ServiceLocator Instance = new ServiceLocator();
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Register<T>(T service)
        {
            // The key is the type argument T, not the runtime type. A service registered as
            // ICustomIdentity must therefore be looked up as ICustomIdentity.
            _services[typeof(T)] = service;
        }

        public T GetService<T>()
        {
            object service;
            // A type that was never registered gives default(T), which is null for interfaces.
            // ServerApiInvoker.Ticket checks for that null and falls back to an empty ticket.
            return _services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
        }
    }
}
