/*
 * Hub that lets clients list, start and stop the audio shows held in
 * ProgramHelpers.Program.AudioShows, looked up by id. Each public method wraps its work in a
 * try/catch. Any exception, such as one from an unknown id, becomes a logged AudioShow error and a
 * front-end response, with the id passed in as context where the method has one. GetShows and
 * GetShow share GetShowData, which reads a show's play status and file list into a ShowData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Models;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Renravio.Core.Sub.SignalR.ZoneControl;

public class AudioShow : HubWithMetrics
{
    private readonly ILogger log = Log.ForContext<AudioShow>();

    protected override string GetMetricLabel()
    {
        return "audio_show";
    }

    /// <summary>
    /// Only filename[0] is used, and an empty array throws and is reported through the catch.
    /// SetPlayingFile is awaited before Play, so the play call begins only after the file change
    /// has completed. Both results come back together as one anonymous object.
    /// </summary>
    public async Task<CwsResponse> RunShow(string id, string[] filename)
    {
        try
        {
            var show = ProgramHelpers.Program.AudioShows[id];
            var status = await show.SetPlayingFile(filename[0]);
            var playstate = await show.Play();

            return new CwsResponse
            {
                Status = "Success",
                Message = new List<object> { new { status, playstate } }
            };
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AudioShow, "RunShow", e, "", "", "",
                "", id, "", "", "", "", "", "", "", "", "", "", "");
            log.Error(e, errorMessage.LogMessage);
            return errorMessage.FrontEndResponse;
        }
    }

    public async Task<CwsResponse> CancelShow(string id)
    {
        try
        {
            var show = ProgramHelpers.Program.AudioShows[id];
            var status = await show.Stop();
            return new CwsResponse
            {
                Status = "Success",
                Message = new List<object> { new { status } }
            };
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AudioShow, "CancelShow", e, "", "", "",
                "", id, "", "", "", "", "", "", "", "", "", "", "");
            log.Error(e, errorMessage.LogMessage);
            return errorMessage.FrontEndResponse;
        }
    }

    /// <summary>
    /// Shows are read one after another, each needing several awaited calls, so the time grows with
    /// the number of shows, and any single failure fails the whole list. The list is returned as
    /// one element with a shows property.
    /// </summary>
    public async Task<CwsResponse> GetShows()
    {
        try
        {
            var shows = new System.Collections.Generic.List<Models.ShowData>();
            foreach (var show in ProgramHelpers.Program.AudioShows)
            {
                shows.Add(await GetShowData(show.Key));
            }

            return new CwsResponse()
            {
                Status = "Success",
                Message = new List<object> { new { shows } }
            };
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AudioShow, "GetShows", e, "", "", "",
                "", "", "", "", "", "", "", "", "", "", "", "", "");
            log.Error(e, errorMessage.LogMessage);
            return errorMessage.FrontEndResponse;
        }
    }

    public async Task<CwsResponse> GetShow(string id)
    {
        try
        {
            // The single element's property is named zone, and clients read it by that key.
            var zone = await GetShowData(id);
            return new CwsResponse
            {
                Status = "Success",            
                Message = new List<object> { new { zone } }
            };
        }
        catch (Exception e)
        {
            var errorMessage = ProgramHelpers.CreateErrorMessage(ErrorMessageType.AudioShow, "GetShow", e, "", "", "",
                "", id, "", "", "", "", "", "", "", "", "", "", "");
            log.Error(e, errorMessage.LogMessage);
            return errorMessage.FrontEndResponse;
        }
    }

    /// <summary>
    /// Builds a ShowData from the live show: running flag, active file, progress and remaining. It
    /// then adds one option-type FileName parameter whose allowed options are the show's files.
    /// </summary>
    private async Task<Models.ShowData> GetShowData(string id)
    {
        var show = ProgramHelpers.Program.AudioShows[id];
        var showData = new Models.ShowData
        {
            Id = show.Id,
            Name = show.Name,
            Status = new Models.ShowData.RunningStatus
            {
                Running = await show.GetPlayStatus(),
                ActiveFile = await show.GetCurrentPlayingFile(),
                Progress = await show.GetProgress(),
                Remaining = await show.GetRemaining()
            },
            Parameters = new System.Collections.Generic.List<Models.ShowData.Parameter>()
        };
        var showFiles = await show.GetAllFiles();
        //we need to get the show files and put them in a list of allowed options
        var allowedOptions = new System.Collections.Generic.List<Models.ShowData.AllowedOption>();
        foreach (var file in showFiles)
        {
            // Paths keep only the text after the last '/': "music/intro.wav" becomes "intro.wav",
            // and "a/b/" becomes an empty name. Entries without '/' pass through unchanged.
            if (file.Contains('/'))
            {
                allowedOptions.Add(new Models.ShowData.AllowedOption { Name = "FileName", Value = file.Split('/')[^1] });
                continue;
            }

            allowedOptions.Add(new Models.ShowData.AllowedOption { Name = "FileName", Value = file });
        }

        showData.Parameters.Add(new Models.ShowData.Parameter
        {
            Name = "FileName", Type = "option",
            AllowedOptions = allowedOptions
        });
        return showData;
    }
}
