/*
 * Sends recorded action XML for one user and script to the server with PostRecordMark.
 * MatchResultHandler builds one of these for each saved recording.
 */
using AutoRobo.Core.Models;
using AutoRobo.WebApi;
using AutoRobo.WebApi.Entities;
using Newtonsoft.Json;

namespace AutoRobo.ClientLib.PageHooks.Models
{
    public class CustomScriptWriteRepository : IActionNameRepository, IActionWriteRepository
    {       
        private string _userid, _scriptId;
        public CustomScriptWriteRepository(string userid, string scriptId)
        {
            _userid = userid;
            _scriptId = scriptId;
        }
        
        public void Write(string actionxml)
        {
            ServerApiInvoker.PostRecordMark(_userid, _scriptId, actionxml);
        }
    }
}
