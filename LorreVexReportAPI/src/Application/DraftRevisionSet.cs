/*
 * Holds four draft references, each a draft id with a revision number: validation, extraction for
 * the first and second model, and customize utility.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LorreVex.Report.API.Application;

public class DraftRevisionSet
{
    public DraftRevision Validation { get; set; }
    public DraftRevision ExtractionForFirstModel { get; set; }
    public DraftRevision ExtractionForSecondModel { get; set; }
    public DraftRevision CustomizeUtility { get; set; }
}

public class DraftRevision
{
    public Guid DraftId { get; set; }
    public int Revision { get; set; }
}
