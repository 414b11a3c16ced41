/*
 * Stand-in for the client's sign-in service: a fixed signed-in user with a ticket and, unless left
 * out, a bound mock user.
 */
using AutoRobo.ClientLib.PageServices;

namespace Example
{
    public class SignInIdentity : ICustomIdentity
    {
        public SignInIdentity(bool withMockUser)
        {
            if (withMockUser)
                MockUser = new MockUser { Id = "mu1", Email = "mu1@mail.test" };
        }

        public string UserId { get { return "u1"; } }
        public string Ticket { get { return "ticket-u1"; } }
        public MockUser MockUser { get; private set; }
    }
}
