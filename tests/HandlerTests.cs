/*
 * Tests the page-hook handlers end to end: each test loads a page file into a FakeHttpContext
 * through Program.Open, runs a named handler through Program.Call, then checks the result, the
 * form values or what the handler sent to the stub server. One StubServer, seeded from seed.json,
 * is started once for the whole class and serves every test, so posts stored by one test stay
 * visible to later ones. After a handler runs, tests raise user clicks on the stub browser and
 * call DoEvents, which runs the calls queued with BeginInvoke in order; queued work runs only
 * then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using AutoRobo.ClientLib.PageHooks;
using AutoRobo.ClientLib.PageHooks.Handler;
using AutoRobo.ClientLib.PageHooks.Views;
using AutoRobo.ClientLib.PageServices;
using AutoRobo.WebApi;
using AutoRobo.WebApi.Entities;
using Example;
using Newtonsoft.Json.Linq;
using Util;
using Xunit;

public class HandlerTests
{
    static readonly StubServer.StubServer Server;
    static readonly string Pages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pages");
    const string Shop = "http://www.shop.test/login", Blog = "http://www.blog.test/login";
    const string Form = "form.html", Blank = "blank.html";
    /// <summary>
    /// Set by each Call so a test can raise clicks, run DoEvents or read form values on the page
    /// that the handler just processed.
    /// </summary>
    FakeHttpContext _context;
    readonly SignInIdentity _identity = new SignInIdentity(true);

    /// <summary>
    /// Binding a TcpListener to port 0 makes the OS pick a free port, which is released again so
    /// that the stub server's HttpListener can take it. Read and the URL assertions build their
    /// addresses from StringHelper.Domain, so it is set to the same port.
    /// </summary>
    static HandlerTests()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Server = new StubServer.StubServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
        Server.Start();
        StringHelper.Domain = "http://127.0.0.1:" + port;
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with _identity (mock user
    /// mu1) registered again, whatever identity an earlier test registered.
    /// </summary>
    public HandlerTests() { ServiceLocator.Instance.Register<ICustomIdentity>(_identity); }

    /// <summary>
    /// Each value is split at its first '=' only, so the value itself may contain '='. Every string
    /// must contain '=', since pair[1] is read unconditionally.
    /// </summary>
    object Call(string handler, string url, string page, params string[] values)
    {
        _context = Program.Open(File.ReadAllText(Path.Combine(Pages, page)), url);
        var expando = new Expando();
        foreach (var pair in values.Select(v => v.Split(new[] { '=' }, 2)))
            expando.SetProperty(pair[0], pair[1]);
        return Program.Call(handler, _context, expando);
    }

    /// <summary>
    /// Throws unless the result is an IResult whose Model is a List&lt;ScriptObject&gt;; for
    /// example, scripts s2 and s5 give "s2,s5".
    /// </summary>
    static string Ids(object result) { return string.Join(",", ((List<ScriptObject>)((IResult)result).Model).Select(s => s.Id)); }

    /// <summary>
    /// For a path with no route of its own, the stub server answers with a JSON array of the
    /// earlier posts to that path whose fields equal every query field, so "[]" means nothing
    /// matching was posted.
    /// </summary>
    static string Read(string path) { return HttpRequestWapper.GetData(StringHelper.Domain + "/" + path, "t"); }

    [Fact]
    public void MatchesTheDomainScriptsWithoutThePrivateOne_OnlyForMatchEvents_CachedPerDomain()
    {
        var result = (IResult)Call("MatchHandler", Shop, Form);
        Assert.IsType<DefaultView>(result);
        Assert.False(result.Continue);
        Assert.Equal("s2,s5", Ids(result));
        // The blog page with EventType MatchResultIfError still gives a match, while any other
        // EventType gives an EmptyResult.
        Assert.Equal("s3,s4", Ids(Call("MatchHandler", Blog, Form, "EventType=MatchResultIfError")));
        Assert.IsType<EmptyResult>(Call("MatchHandler", Blog, Form, "EventType=Other"));
        // Removing s3 from the shared seed still yields "s3,s4", which shows the blog domain's
        // scripts were kept from the earlier call. The finally block puts s3 back so later tests
        // see the full seed.
        var scripts = (JArray)Server.Seed["Scripts"];
        var s3 = scripts[2];
        s3.Remove();
        try { Assert.Equal("s3,s4", Ids(Call("MatchHandler", Blog, Form, "EventType=MatchResult"))); }
        finally { scripts.Insert(2, s3); }
        // With the identity that has no mock user, s1 is also listed, so s1 is the script that was
        // left out above.
        ServiceLocator.Instance.Register<ICustomIdentity>(new SignInIdentity(false));
        Assert.Equal("s1,s2,s5", Ids(Call("MatchHandler", Shop, Form)));
    }

    [Theory]
    [InlineData("1", "Sign.in|Log in", true)]
    [InlineData("1", "Nowhere", false)]
    [InlineData("2", "form.login #ff0000@@@", true)]
    [InlineData("2", "table.login", false)]
    [InlineData("2", "form#login.login", true)]
    [InlineData("3", "//table|//form[@id='login']", true)]
    [InlineData("3", "//table", false)]
    [InlineData("3", "//[", false)]
    [InlineData("4", "12|-176232096", true)]
    [InlineData("4", "12", false)]
    public void EachRecognizerAnswersForThePage(string pageRecognize, string similarity, bool expected)
    {
        // PageRecognize picks one of four recognizers, and Similarity is a pattern in that
        // recognizer's syntax. "//[" is invalid XPath and must give false rather than throw, since
        // a thrown exception would fail the assertion.
        Assert.Equal(expected, Call("SimilarityCompare", Shop, Form, "PageRecognize=" + pageRecognize, "Similarity=" + similarity));
    }

    [Fact]
    public void StopsWhereTheRootDomainHasNoStaff()
    {
        Assert.True(((IResult)Call("PageHandler", Shop, Form)).Continue);
        Assert.False(((IResult)Call("PageHandler", "http://blog.test/", Form)).Continue);
    }

    [Fact]
    public void RecordsTheClickedElementsAndReplaysThemOnAnEmptyPage()
    {
        const string script = "MatchScript={\"Id\":\"r1\",\"ModelId\":\"-1\"}";
        Call("MatchResultHandler", Shop, Form, script);
        // Five clicks, input[1] twice, are raised, but only three Action elements are expected in
        // the saved mark.
        foreach (var xpath in new[] { "//input[1]", "//input[1]", "//select", "//input[@type='submit']", "//button" })
            _context.CoreBrowser.RaiseClick(xpath);
        // The recording work is queued on the browser, so nothing reaches the server until the
        // queue is run here.
        _context.CoreBrowser.DoEvents();
        var mark = ServerApiInvoker.Get_record_mark("u1", "r1");
        // Splitting on "<Action " gives one more piece than there are occurrences, hence the minus
        // one.
        Assert.Equal(3, mark.Split(new[] { "<Action " }, StringSplitOptions.None).Length - 1);
        Assert.Contains("Name=\"Typing\" XPath=\"/html[1]/body[1]/form[1]/input[1]\" Value=\"alice\"", mark);
        // The blank page starts as "user= note= city=a". Replaying r1's mark there yields
        // user=alice and city=b, the values of the recorded page.
        Call("MatchResultHandler", Shop, Blank, script);
        _context.CoreBrowser.DoEvents();
        Assert.Equal("user=alice note= city=b", Program.FormValues(_context));
    }

    [Fact]
    public void AShortMarkIsNotReplayedAndAnEndClickWithoutScriptIdSavesNothing()
    {
        // An "<Actions/>" mark has no actions, so replaying it must leave the blank page at its
        // defaults.
        ServerApiInvoker.PostRecordMark("u1", "r2", "<Actions/>");
        Call("MatchResultHandler", Shop, Blank, "MatchScript={\"Id\":\"r2\"}");
        _context.CoreBrowser.DoEvents();
        Assert.Equal("user= note= city=a", Program.FormValues(_context));
        // Without an Id in MatchScript, the clicks ending at the button must post no mark, which
        // the empty ScriptId query confirms.
        Call("MatchResultHandler", Shop, Form, "MatchScript={\"ModelId\":\"-1\"}");
        _context.CoreBrowser.RaiseClick("//input[1]");
        _context.CoreBrowser.RaiseClick("//button");
        _context.CoreBrowser.DoEvents();
        Assert.Equal("[]", Read("api/RecordMark?UserId=u1&ScriptId="));
    }

    [Fact]
    public void ANewRecordingDropsTheClicksOfOneThatEndedWithoutTheMarker()
    {
        // A single handler instance on a single context runs two recordings in turn. Only r3
        // clicks the input, and only r4 clicks the button.
        var handler = new MatchResultHandler();
        _context = Program.Open(File.ReadAllText(Path.Combine(Pages, Form)), Shop);
        foreach (var id in new[] { "r3", "r4" })
        {
            var expando = new Expando();
            expando.SetProperty("MatchScript", "{\"Id\":\"" + id + "\"}");
            handler.Process(_context, expando);
            _context.CoreBrowser.RaiseClick(id == "r3" ? "//input[1]" : "//button");
            _context.CoreBrowser.DoEvents();
        }
        Assert.Equal("[]", Read("api/RecordMark?UserId=u1&ScriptId=r4"));
    }

    /// <summary>
    /// This WinForms timer ticks every 50 ms only while a message loop runs, such as that of a
    /// modal dialog the handler opens. With ok set, it picks the first entry of a
    /// SchemaObjectSelect and presses its accept button; any other open form is closed. The
    /// caller's using disposes the timer, which stops it.
    /// </summary>
    static Timer Answer(bool ok)
    {
        var timer = new Timer { Interval = 50, Enabled = true };
        timer.Tick += (s, e) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                var select = form as SchemaObjectSelect;
                if (select != null && ok)
                {
                    select.Controls.OfType<ListBox>().First().SelectedIndex = 0;
                    ((Button)select.AcceptButton).PerformClick();
                }
                else
                    form.Close();
            }
        };
        return timer;
    }

    [Theory]
    [InlineData(true, true, "user=bob note=from model m1 city=c")]
    [InlineData(false, true, "user=alice note= city=b")]
    [InlineData(true, false, "user=alice note= city=b")]
    public void TheChosenSchemaObjectRunsTheModel(bool ok, bool mockUser, string form)
    {
        // Only ok together with a mock user runs model m1, giving bob. The other rows expect the
        // Form page unchanged.
        ServiceLocator.Instance.Register<ICustomIdentity>(new SignInIdentity(mockUser));
        using (Answer(ok))
            Assert.IsType<EmptyResult>(Call("MatchResultHandler", Shop, Form, "MatchScript={\"Id\":\"s1\",\"ModelId\":\"m1\"}"));
        _context.CoreBrowser.DoEvents();
        Assert.Equal(form, Program.FormValues(_context));
    }

    [Fact]
    public void WithoutSchemaObjectsTheModelPageOpens()
    {
        Call("MatchResultHandler", Shop, Form, "MatchScript={\"Id\":\"s2\",\"ModelId\":\"m2\"}");
        // Model m2 has no schema objects, so exactly one window is expected, showing the model
        // page from the stub server.
        Assert.Equal(StringHelper.Domain + "/api/model/m2", _context.Windows.Single().LocationUrl);
    }

    [Fact]
    public void RunsTheRegisterScriptsWithTracingOff()
    {
        var result = (IResult)Call("RegisterHandler", Shop, Blank, "MatchScript={\"Id\":\"s5\"}");
        _context.CoreBrowser.DoEvents();
        Assert.IsType<RegisterResultView>(result);
        // The result's Model is the MatchScript JSON passed in, unchanged.
        Assert.Equal("{\"Id\":\"s5\"}", result.Model);
        Assert.False(_context.EnableTracing);
        Assert.Equal("user=newuser note= city=a", Program.FormValues(_context));
    }

    [Fact]
    public void PostsTheRegistrationAndRematches()
    {
        var result = Call("RegisterResultHandler", Shop, Form, "MatchScript={\"Id\":\"s5\",\"WebSiteId\":\"w1\"}", "SpecifyValue=newuser");
        Assert.Equal("s2,s5", Ids(result));
        Assert.True(_context.EnableTracing);
        // The stored registration carries the mock user's id mu1, not the signed-in id u1.
        Assert.Contains("\"UserId\":\"mu1\",\"ScriptId\":\"s5\",\"SpecifyValue\":\"newuser\"", Read("api/RegisterAccountMatch?SpecifyValue=newuser"));
    }

    [Fact]
    public void TypesTheMockUsersEmail()
    {
        // The stub server's api/RegisterEmail route puts the e-mail into its seeded script, so the
        // mock user's address lands in the note field.
        Assert.IsType<RegisterEmailResultView>(Call("RegisterEmailHandler", Shop, Form));
        _context.CoreBrowser.DoEvents();
        Assert.Equal("user=alice note=mu1@mail.test city=b", Program.FormValues(_context));
    }

    [Theory]
    [InlineData("已收到验证邮件", true)]
    [InlineData("true", false)]
    public void StoresWhetherTheMailArrived(string checkingMail, bool active)
    {
        // Only the first CheckingMail value marks the mail as arrived.
        Assert.Equal("s2,s5", Ids(Call("RegisterEmailResultHandler", Shop, Form, "CheckingMail=" + checkingMail)));
        Assert.Equal(active, _identity.MockUser.IsActiveMail);
        // Both theory rows post to the same path, and the server keeps posts in order, so EndsWith
        // checks the latest post.
        Assert.EndsWith("\"IsActiveMail\":\"" + active + "\"}]", Read("api/EmailRegisterStatue?UserId=mu1"));
    }

    [Fact]
    public void ReadsThePropertyBeforeTheFieldAndDefaults()
    {
        // A property wins over a field of the same name (2, not 1), and a field is read when there
        // is no property. A missing name gives 0, false, "" or default(DateTime).
        var expando = new Expando();
        expando.SetField("N", "1");
        expando.SetProperty("N", "2");
        expando.SetField("D", "2026-01-02");
        Assert.Equal(2, expando.GetInt("N"));
        Assert.Equal(new DateTime(2026, 1, 2), expando.GetDate("D"));
        Assert.False(expando.Contain("M"));
        Assert.Equal(0, expando.GetInt("M"));
        Assert.False(expando.GetBoolean("M"));
        Assert.Equal("", expando.GetString("M"));
        Assert.Equal(default(DateTime), expando.GetDate("M"));
    }
}
