// Names the REST API's controllers use for types the REST line has under other names.
global using AuthenticationSessionContextEnum = RalviRio.RestApi.Models.AuthenticationSessionContext;
