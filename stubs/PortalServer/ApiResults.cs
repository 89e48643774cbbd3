// Stand-in for the RenraTor Portal WebAPI: the error and empty bodies its routes answer with.

using System.Text.Json.Nodes;

namespace PortalServer;

/// <summary>Common response bodies.</summary>
public static class ApiResults
{
    /// <summary><paramref name="statusCode"/> with body <c>{"message":"..."}</c>.</summary>
    public static IResult Error(int statusCode, string message) =>
        Results.Json(new JsonObject { ["message"] = message }, statusCode: statusCode);

    /// <summary>400 <c>{"message":"..."}</c>.</summary>
    public static IResult BadRequest(string message) => Error(StatusCodes.Status400BadRequest, message);

    /// <summary>404 <c>{"message":"..."}</c>.</summary>
    public static IResult NotFound(string message = "Not found.") => Error(StatusCodes.Status404NotFound, message);

    /// <summary>200 with an empty object, <c>{}</c>.</summary>
    public static IResult EmptyObject() => Results.Json(new JsonObject());
}
