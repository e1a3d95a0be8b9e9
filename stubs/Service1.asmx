<%-- Stand-in for the client's web service; its code is Service1.asmx.cs --%>
<%@ WebService Language="C#" Class="wxmStub.Service1, wxmStub" %>
