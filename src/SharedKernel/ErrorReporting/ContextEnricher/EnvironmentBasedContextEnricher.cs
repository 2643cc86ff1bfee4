/*
 * Yields host and process facts for every alert: environment and application names, machine name,
 * assembly version, heap sizes, operating system and target framework. The host environment is
 * optional, so its two items carry null when none was injected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Hosting;

namespace Torvovex.SharedKernel.ErrorReporting.ContextEnricher;

public class EnvironmentBasedContextEnricher : IAlertContextEnricher
{
    private readonly IHostEnvironment _hostEnvironment;

    public EnvironmentBasedContextEnricher(IHostEnvironment hostEnvironment = null) => 
        _hostEnvironment = hostEnvironment;
    
    public IEnumerable<AlertContextItem> EnrichContext(Alert alert)
    {
        yield return new AlertContextItem("EnvironmentName", _hostEnvironment?.EnvironmentName);
        yield return new AlertContextItem("ApplicationName", _hostEnvironment?.ApplicationName);
        yield return new AlertContextItem("MachineName", Environment.MachineName);
        // GetExecutingAssembly is the assembly that contains this class, so this reports that
        // assembly's version, which need not be the host application's.
        yield return new AlertContextItem("ApplicationVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString());
        // Passing false reads the current estimate without forcing a collection; HeapSizeBytes
        // comes from the most recent GC's memory info.
        yield return new AlertContextItem("UsedHeapSize", GC.GetTotalMemory(false));
        yield return new AlertContextItem("TotalHeapSize", GC.GetGCMemoryInfo().HeapSizeBytes);
        yield return new AlertContextItem("OperatingSystem", Environment.OSVersion.ToString());
        yield return new AlertContextItem("FrameworkVersion", AppDomain.CurrentDomain.SetupInformation.TargetFrameworkName);
    }
}
