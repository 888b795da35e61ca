using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace LorreVex.Report.Infrastructure;

public static class DbContextBulkExtentions
{
    private struct OwnedTypeCommand
    {
        public OwnedTypeCommand(System.Reflection.PropertyInfo property, DbCommand command, IProperty foreignKey)
        {
            Property = property;
            Command = command;
            ForeignKey = foreignKey;
        }


        public IProperty ForeignKey { get; }

        public DbCommand Command { get; }

        public System.Reflection.PropertyInfo Property { get; }
    }

    /** <summary>
         Metoda zwraca komendę SQL wykorzystywaną do inserta nowego rekordu do bazy danych.
         Potrzebna jest wersja SQL (command),
         ponieważ wykorzystujemy zwykły sqlite connection do wysłania komendy bez potrzeby
         budowania zapytania w LINQ to Entities.
         </summary>

         <param name="connection">Połączenie do aktywnej bazy SQLite</param>
         <param name="entityType">Typ przechowywanych encji.</param>
         <returns>Wygenerowane polecenie INSERT</returns>
         */
    private static DbCommand CreateInsertCommand(DbConnection connection, IEntityType entityType)
    {
        var tableName = entityType.GetTableName();
        // Computed columns are left out because the database fills them.
        var cols =
            entityType.GetProperties().Where(x => x.GetComputedColumnSql() == null);
        var propName = cols.Select(x => x.Name).ToList();

        var cmd = connection.CreateCommand();

        // Column names come from the mapping and parameter names from the property names, in the
        // same order, so each @Name parameter matches its bracketed column.
        cmd.CommandText = $"INSERT INTO [{tableName}] " +
                          $"({string.Join(", ", cols.Select(x => "[" + x.GetColumnName() + "]"))}) " +
                          $"VALUES ({string.Join(", ", propName.Select(x => "@" + x))});";

        //Dla każdej kolumny zostanie dodany obiekt reprezentujący jego wartość.
        foreach (var prop in cols)
        {
            // Each parameter is created by name and gets its value before each execution.
            cmd.Parameters.Add(new SqliteParameter { ParameterName = "@" + prop.Name });
        }


        return cmd;
    }

    /** <summary>
         Metoda realizuje inserty dla całej listy wejściowej właściwości.
         </summary>

         <param name="context">Context z którego ma zostać wykonany insert.</param>
         <param name="entities">Encje do przetwarzania</param>
         <param name="dbCommand">Przygotowane polecenie, może być null (wtedy zostanie wygenerowane)</param>
         */
    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities, DbCommand dbCommand = null,
        string definingNavigationName = null, IEntityType definingEntityType = null)
    {
        //Pobranie informacji z struktury obiektowej
        var entityType = context.Model.FindEntityType(typeof(T));

        // Owned types can be shared by several owners, so they are looked up again by navigation
        // name and owning type.
        if (entityType is null)
            entityType = context.Model.FindEntityType(typeof(T), definingNavigationName, definingEntityType);


        var cols = entityType.GetProperties().Where(x => x.GetComputedColumnSql() == null);

        //Pobranie połączenia z kontekstu
        var connection = context.Database.GetDbConnection();


        var ownedTypes = new List<OwnedTypeCommand>();
        var ownedNavigations = entityType.GetNavigations().Where(a => a.TargetEntityType.IsOwned());
        //Dla wszystkich encji zagnieżdżonych tworzone są polecenia do zapytań SQL
        foreach (var owned in ownedNavigations)
        {
            // The CLR property must have the same name as the navigation; First throws if it does
            // not.
            var ownedProperty = typeof(T).GetProperties().First(x => x.Name == owned.Name);
            var cmd = CreateInsertCommand(connection, owned.TargetEntityType);
            // The first foreign key property of the owned type is taken as the link to the parent.
            var foreignKey = owned.TargetEntityType.GetProperties().First(x => x.IsForeignKey());
            ownedTypes.Add(new OwnedTypeCommand(ownedProperty, cmd, foreignKey));
        }

        // A command passed in by the caller is reused with its parameters left in place. Only
        // values are overwritten for each entity. It stays the caller's to dispose; only a
        // command made here is disposed here.
        using var ownCmd = dbCommand is null ? CreateInsertCommand(connection, entityType) : null;
        var dbCmd = dbCommand ?? ownCmd;

        //Dla wszystkich parametrów są mapowane ich wartości
        foreach (var entity in entities)
        {
            //Dla wszystkich kolumn do przeniesienia są przypisane wartości do parametrów.
            foreach (var prop in cols)
            if (!prop.GetContainingForeignKeys().Any(x => x.IsOwnership))
            {
                // The key linking an owned record to its parent is skipped here. Its value is
                // copied from the parent's parameter before each call, so it survives the loop.
                var fieldValue = prop.PropertyInfo.GetValue(entity);
                var converter = prop.GetValueConverter();
                if (converter != null) fieldValue = converter.ConvertToProvider(fieldValue);
                // A null value is sent as DBNull.Value, because a parameter whose Value is null is
                // not given a value when the command runs.
                dbCmd.Parameters["@" + prop.Name].Value = fieldValue ?? DBNull.Value;
            }

            //Zapytanie SQL jest wykonywane.
            dbCmd.ExecuteNonQuery();

            //Encje zagnieżdżone zostają przeniesione.
            foreach (var owned in ownedTypes)
            {
                var principalName = owned.ForeignKey.FindFirstPrincipal().Name;
                // The owned record takes the parent key from the value just bound on the parent
                // command, not from the entity. So the parent's principal key must be among the
                // bound columns.
                owned.Command.Parameters["@" + owned.ForeignKey.Name].Value =
                    dbCmd.Parameters["@" + principalName]
                        .Value;

                var ownedValue = owned.Property.GetValue(entity);
                // An optional owned object that is not set has no row.
                if (ownedValue is null)
                    continue;

                // Collections of owned records go through BulkInsert again. A single owned object
                // is wrapped in a one-element list. The dynamic cast picks T from the runtime
                // type.
                if (ownedValue is IEnumerable<object>)
                    BulkInsert(context, (dynamic)ownedValue, owned.Command, owned.Property.Name, entityType);
                else
                    BulkInsertOne(context, (dynamic)ownedValue, owned.Command, owned.Property.Name, entityType);
            }
        }

        foreach (var owned in ownedTypes)
            owned.Command.Dispose();
    }


    /** <summary>
         Metoda realizuje insert dla pojedynczej encji.
         </summary>

         <param name="context">Context z którego ma zostać wykonany insert.</param>
         <param name="entity">Zmienna do przetwarzania</param>
         <param name="dbCommand">Przygotowane polecenie</param>
         */
    public static void BulkInsertOne<T>(this DbContext context, T entity, DbCommand dbCommand = null,
        string definingNavigationName = null, IEntityType definingEntityType = null)
    {
        // This wraps a single entity so the same code path handles owned records and their
        // commands.
        context.BulkInsert(new List<T> { entity }, dbCommand, definingNavigationName, definingEntityType);
    }
}
