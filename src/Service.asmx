<%@ WebService Language="C#" CodeBehind="Service.asmx.cs" Class="_WebservicesIntegradoPlan.Service" %>
