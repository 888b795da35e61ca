/*
 * Carries a request to turn grouping on or off for one property of an element type within a draft,
 * identified by draft id, type key and property key.
 */
using LorreVex.Setting.API.Application.ApplicationServices;
using LorreVex.Setting.Domain.DraftAggregate;
using LorreVex.Setting.Domain.DomainService;
using LorreVex.Setting.Domain.ElementTypeAggregate;
using LorreVex.Share.API.Application.Commands;
using System;

namespace LorreVex.Setting.API.Application.Commands;


public class SaveGroupingSettingCommand
{
    public Guid DraftId { get; set; }

    public string TypeKey { get; set; }

    public string PropertyKey { get; set; }

    public bool IsEnabled { get; set; }
}
