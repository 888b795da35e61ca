/*
 * Two-value enumeration distinguishing a First side from a Second side.
 */
namespace LorreVex.Setting.API.Application.CustomizeTable;
public enum ModelSide
{
    First,
    Second,
}
