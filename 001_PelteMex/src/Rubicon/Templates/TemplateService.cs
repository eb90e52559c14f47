/*
 * Builds the template catalog by reading every JSON index file in the print and interactive index
 * folders under the shared templates path. Each file is deserialized into TemplateInfo entries. An
 * entry is marked downloaded when a file named by its Id exists in that path. Any failure is
 * logged, and the entries gathered up to that point are returned, so callers get a partial or
 * empty list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common.NetStandard;

using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

namespace PelteMex.Rubicon.Templates;

public class TemplateService
{
    private readonly IPathConfig _pathConfig;
    private readonly ILogger<TemplateService> _logger;

    public TemplateService(IPathConfig pathConfig, ILogger<TemplateService> logger)
    {
        _pathConfig = pathConfig;
        _logger = logger;
    }

    public List<TemplateInfo> GetTemplates()
    {
        var templateItems = new List<TemplateInfo>();

        try
        {
            // Both folders are listed before the loop starts, so a missing folder throws before
            // any index file is read. Print entries come before interactive ones in the result.
            var activityIndexFiles = Directory.GetFiles(_pathConfig.SharedTemplatesPath + "/print/index")
                .Concat(Directory.GetFiles(_pathConfig.SharedTemplatesPath + "/interactive/index"));

            foreach(var indexFile in activityIndexFiles)
            {
                var activityItems = JsonConvert.DeserializeObject<List<TemplateInfo>>(File.ReadAllText(indexFile));
                // An item's Id is treated as a path under the shared templates folder. For
                // example, Id "print/a.zip" checks SharedTemplatesPath + "/print/a.zip".
                foreach(var item in activityItems.Where(item => File.Exists(_pathConfig.SharedTemplatesPath + "/" + item.Id)))
                {
                    item.Downloaded = true;
                }

                templateItems.AddRange(activityItems);
            }
        }
        catch(Exception e)
        {
            _logger.LogError(e, "Failed to get templates");
        }

        return templateItems;
    }
}
