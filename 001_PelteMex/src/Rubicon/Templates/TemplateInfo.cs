/*
 * Data shapes for templates: a category tree node with named children, and a serializable template
 * record read from JSON index files. TemplateService sets Downloaded to true when a file named by
 * the record's Id exists under the shared templates path. All other fields come from the index
 * data.
 */
using System;
using System.Collections.Generic;

using PelteMex.LWData;
using PelteMex.Interfaces;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Activities;

using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PelteMex.Rubicon.Templates;

public class TemplateCategoryNode
{
    public string Name { get; set; }
    /// <summary>
    /// Children holds nested nodes of the same type, so categories form a tree of any depth.
    /// </summary>
    public IEnumerable<TemplateCategoryNode> Children { get; set; }
}

[Serializable]
public class TemplateInfo
{
    public string Id { get; set; }
    public string Locale { get; set; }
    public string Name { get; set; }
    public string Author { get; set; }
    public string Description { get; set; }
    public string Tags { get; set; }
    public string SampleID { get; set; }
    public bool IsPerformanceEnabled { get; set; }
    public string ThumbnailUrl { get; set; }
    public bool Downloaded { get; set; }
    public string LocalContentRevision { get; set; }
    public InteractionType InteractionType { get; set; }
    public IEnumerable<string> Categories { get; set; }
}
