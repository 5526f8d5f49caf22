<%@ WebService Language="C#" Class="StrategyLightService" %>
