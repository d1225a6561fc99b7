namespace BelleRia.WebService
{
    using System.CodeDom.Compiler;

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void AgentOpAttendCheckCompletedEventHandler(object sender, AgentOpAttendCheckCompletedEventArgs e);
}
