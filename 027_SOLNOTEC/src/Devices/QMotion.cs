/*
 * Wraps the shade cloud's REST API for one gateway: it exchanges an integration code for a token,
 * lists devices and groups, reads lift levels and sends move and stop commands. Every request goes
 * through one SOLNOTECHttp client. After each call, the endpoint method reads the outcome from
 * that client's Response.StatusCode and returns true only for 200 OK; any other status or a caught
 * exception gives false. Link must run before requests, and setToken or getToken must install the
 * Authorization header. GatewayID must be set before the list calls because it goes into their
 * query strings.
 */
using Crestron.SimplSharp;
using SOLNOTEC.QMotion.Platform;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace SOLNOTEC.Devices
{
  /// <summary>
  /// Owns both the HttpClient and the REST wrapper built on it, and releases both in Dispose.
  /// </summary>
  public class QMotion : IDisposable
  {
    /// <summary>
    /// All callbacks are optional; every invoke uses ?., so a null handler simply skips the report.
    /// </summary>
    public Action<string> onConsole;
    public Action<string, Exception> onException;
    /// <summary>
    /// getToken raises these three for 404, 401 and 403 in turn.
    /// </summary>
    public Action onNotFound;
    public Action onUnAuthorized;
    public Action onFobidden;
    /// <summary>
    /// Starts empty; establishToken sends whatever is here, unchanged, as the Authorization header
    /// value.
    /// </summary>
    public string Token { get; set; } = "";
    HttpClient _client { get; set; } = new HttpClient();
    public string GatewayID { get; set; }
    private const string _url = "https://prod-bcs-qm-shadecloud-app.azurewebsites.net/";
    /// <summary>
    /// The cloud address Link uses; the platform's cloudUrl setting changes it, and it defaults to
    /// the address above.
    /// </summary>
    public string Url { get; set; } = _url;
    private SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();
    /// <summary>
    /// Stays null until getDevices first gets 200 OK, and each later success replaces the whole
    /// list; Groups follows the same rule through getGroups.
    /// </summary>
    public List<QMotionDevice> Devices { get; set; }
    public List<QMotionGroup> Groups { get; set; }

    #region Connection

    /// <summary>
    /// Installs a token obtained elsewhere, such as a saved setting, and rebuilds the headers
    /// without contacting the cloud.
    /// </summary>
    public void setToken(string token)
    {
      onConsole?.Invoke("QMotion setToken");
      this.Token = token;
      establishToken();
    }

    public bool getToken(string code)
    {
      try
      {
        onConsole?.Invoke("QMotion getToken: " + code);
        // A null or empty code returns false before any request is made.
        if (string.IsNullOrEmpty(code))
          return false;
        // PATCHes codes/{code} with the fixed client-description body; the result is read only
        // when the status is OK.
        var result = _restClient.patchJSON<QMotionJSONgetTokenResponse>("codes/" + code, new QMotionJSONgetToken(), 3);
        // Every non-OK branch falls through to return false; 204 and 402 fire no callback at all.
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            this.Token = result.token;
            establishToken();
            onConsole?.Invoke("Token received");
            return true;

          case HttpStatusCode.NotFound: // Wrong code
            onNotFound?.Invoke();
            break;

          case HttpStatusCode.NoContent: // Nothing sent
            break;

          case HttpStatusCode.Unauthorized: // Some other Token
            onUnAuthorized?.Invoke();
            break;

          case HttpStatusCode.Forbidden: // Running the same code multiple times before getting it.
            onFobidden?.Invoke();
            break;

          case HttpStatusCode.PaymentRequired: // No license
            break;
        }
      }
      catch (Exception ex)
      {
        onException?.Invoke("QMotion getToken", ex);
      }
      return false;
    }

    /// <summary>
    /// Rebuilds the default headers from scratch so the Authorization value always matches the
    /// current Token; a null Token is sent as an empty string.
    /// </summary>
    private void establishToken()
    {
      _restClient.ClearDefaultHeaders();
      _restClient.AddDefaultHeader("accept", "application/json");
      _restClient.AddDefaultHeader("Authorization", Token ?? "");
    }

    #endregion Connection

    #region Endpoints

    /// <summary>
    /// The current onConsole and onException delegates are combined into the client's at this
    /// moment. Handlers attached to this object later never reach the client, and each extra Link
    /// call adds the handlers again.
    /// </summary>
    public bool Link() // base url
    {
      try
      {
        onConsole?.Invoke("QMotion Link");
        _restClient.onConsole += onConsole;
        _restClient.onException += onException;
        // Url is read only here, so a cloudUrl setting must arrive before Link to affect the
        // requests.
        _restClient.Link(_client, Url, 180, "application/json");

        return true;
      }
      catch (Exception ex) { onException?.Invoke("QMotion Link", ex); }
      return false;
    }

    public void Dispose()
    {
      onConsole?.Invoke("QMotion Dispose");
      _restClient?.Dispose();
      _client?.Dispose();
    }

    public bool getDevices()
    {
      try
      {
        onConsole?.Invoke("QMotion getDevices");
        // Only name, id and deviceType of each returned entry are copied into a QMotionDevice.
        var devices = _restClient.getJSON<List<QMotionJSONgetDevice>>("devices?gatewayId=" + this.GatewayID + "&includeMetrics=true", 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            // A fresh list is built on each success, so devices no longer returned drop out.
            Devices = new List<QMotionDevice>();
            foreach (var device in devices)
            {
              var genDevice = new QMotionDevice()
              {
                Name = device.name,
                ID = device.id,
                Type = device.deviceType,
              };
              Devices.Add(genDevice);
              onConsole?.Invoke($"{genDevice}");
            }
            onConsole?.Invoke($"QMotion Devices {Devices.Count}");

            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion getDevices", ex); }
      return false;
    }

    public bool getDevicesMetrics()
    {
      try
      {
        onConsole?.Invoke("QMotion getDevicesMetrics");
        // On 200 OK this logs the current Devices count and returns true; the returned list is not
        // stored.
        var metrics = _restClient.getJSON<List<QMotionJSONgetDevice>>("metrics?gatewayId=" + this.GatewayID, 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            onConsole?.Invoke($"QMotion Devices {Devices.Count}");
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion getDevices", ex); }
      return false;
    }

    public bool getGroups()
    {
      try
      {
        onConsole?.Invoke("QMotion getGroups");
        var groups = _restClient.getJSON<List<QMotionJSONgetGroup>>("groups?gatewayId=" + this.GatewayID, 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            // Rebuilt on each success like Devices; only name and id are kept.
            Groups = new List<QMotionGroup>();
            foreach (var group in groups)
            {
              var genGroup = new QMotionGroup()
              {
                Name = group.name,
                ID = group.id
              };
              Groups.Add(genGroup);
            }
            onConsole?.Invoke($"QMotion Groups {Groups.Count}");
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion getGroups", ex); }
      return false;
    }

    public bool getShades()
    {
      try
      {
        onConsole?.Invoke("QMotion getShades");
      }
      catch (Exception ex) { onException?.Invoke("QMotion getShades", ex); }
      return false;
    }

    public bool statusShade(QMotionDevice shade)
    {
      try
      {
        onConsole?.Invoke("QMotion statusShade");
        var statuses = _restClient.getJSON<List<QMotionJSONgetStatus>>("/metrics/" + shade.ID, 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            // Uses the first entry named curPosLiftPercentage and parses its value as a 16-bit
            // integer. For example, "45" sets Level to 45, while a non-numeric value throws and
            // ends in the catch with false.
            var status = statuses.Find(x => x.name == "curPosLiftPercentage");
            if (status != null)
            {
              shade.Level = Convert.ToInt16(status.value);
            }
            // A 200 response lacking that entry still returns true and leaves Level unchanged.
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion statusShade", ex); }
      return false;
    }

    /// <summary>
    /// Sends 0, while closeShade sends 100; both discard moveShade's bool result.
    /// </summary>
    public void openShade(QMotionDevice shade)
    {
      moveShade(shade, 0);
    }

    public void closeShade(QMotionDevice shade)
    {
      moveShade(shade, 100);
    }

    public bool moveShade(QMotionDevice shade, int moveTo)
    {
      try
      {
        onConsole?.Invoke($"QMotion moveShade {moveTo}");
        // Local state changes before the request, so Level and isOpened update even when the cloud
        // rejects the command. Only exactly 100 counts as closed; 0, 50 or 99 all mark the shade
        // opened.
        shade.isOpened = (moveTo == 100) ? false : true;
        shade.Level = moveTo;
        // moveTo goes into the body unchecked; the typed response is not inspected, only the
        // status code.
        var response = _restClient.postJSON<QMotionJSONmoveResponse>("/command/single/" + shade.ID + "/liftPercentage", new QMotionJSONmoveDevice(moveTo), 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion moveShade", ex); }
      return false;
    }

    public bool stopShade(QMotionDevice shade)
    {
      try
      {
        onConsole?.Invoke("QMotion stopShade");
        // A stopped shade is marked opened whatever level it halted at, and Level is left as the
        // last commanded value.
        shade.isOpened = true;
        var response = _restClient.postJSON<QMotionJSONmoveResponse>("/command/single/" + shade.ID + "/stopShutterMove", new QMotionJSONnoData(), 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion stopShade", ex); }
      return false;
    }

    public bool statusGroup(QMotionGroup group)
    {
      try
      {
        onConsole?.Invoke("QMotion statusGroup");
        // Same lookup as statusShade, against the group id instead of a shade id.
        var statuses = _restClient.getJSON<List<QMotionJSONgetStatus>>("/metrics/" + group.ID, 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            var status = statuses.Find(x => x.name == "curPosLiftPercentage");
            if (status != null)
            {
              group.Level = Convert.ToInt16(status.value);
            }
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion statusShade", ex); }
      return false;
    }

    public void openGroup(QMotionGroup group)
    {
      moveGroup(group, 0);
    }

    public void closeGroup(QMotionGroup group)
    {
      moveGroup(group, 100);
    }

    public bool moveGroup(QMotionGroup group, int moveTo)
    {
      try
      {
        onConsole?.Invoke($"QMotion moveGroup {moveTo}");
        // Same opened/closed rule and pre-request update as moveShade, posted to the group command
        // path.
        group.isOpened = (moveTo == 100) ? false : true;
        group.Level = moveTo;
        var response = _restClient.postJSON<QMotionJSONmoveResponse>("/command/group/" + group.ID + "/liftPercentage", new QMotionJSONmoveDevice(moveTo), 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion moveGroup", ex); }
      return false;
    }

    public bool stopGroup(QMotionGroup group)
    {
      try
      {
        onConsole?.Invoke("QMotion stopGroup");
        // Unlike stopShade, this leaves isOpened and Level untouched.
        var response = _restClient.postJSON<QMotionJSONmoveResponse>("/command/group/" + group.ID + "/stopShutterMove", new QMotionJSONnoData(), 3);
        switch (_restClient.Response.StatusCode)
        {
          case HttpStatusCode.OK:
            return true;
        }
      }
      catch (Exception ex) { onException?.Invoke("QMotion stopGroup", ex); }
      return false;
    }

    #endregion Endpoints
  }
}
