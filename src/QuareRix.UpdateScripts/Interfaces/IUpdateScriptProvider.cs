/*
 * Contracts for run-once database scripts. A provider hands out the scripts to run before and
 * after a schema update, and each script's Run returns the text that is stored as its result.
 */
using DevExpress.ExpressApp;
using System;
using System.Collections.Generic;

namespace QuareRix.UpdateScripts.Interfaces
{
    public interface IUpdateScriptProvider
    {
        IList<IUpdateScript> GetPreUpdateScripts();
        IList<IUpdateScript> GetPostUpdateScripts();
    }

    public interface IUpdateScript
    {
        string UpdateID { get; }
        string Description { get; }
        DateTime CreatedDate { get; }
        string Run(IObjectSpace space, Version databaseVersion);
        IUpdateScriptType ScriptType { get; }
    }
    /// <summary>
    /// When scripts are found by reflection, an Undefined script matches any requested type.
    /// </summary>
    public enum IUpdateScriptType
    {
        Undefined,
        PreUpdate,
        PostUpdate,
        PostLogin
    }
}
