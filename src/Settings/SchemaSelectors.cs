/*
 * Lets the user pick node schemas, individual node fields or edge schemas from a modal, and hands
 * the picks to a callback. Each method builds one toggle row per schema (or per node and field
 * pair) that `shouldSkip` does not exclude, sorts the rows and shows them in a searchable list.
 * The Accept button only hides the modal. The selection is read in the `OnHide` handler, which
 * maps the checked rows back to definitions through `SchemaManager` before calling `onAccept`.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using Tesserae;
using TNT;
using static Tesserae.UI;

namespace Mosaik.Settings;

///<summary>
/// When something is ran on a schema, this is
/// used to define which nodes and which fields of those nodes are used. 
///</summary>
public static class SchemaSelectors
{
    public static void ShowForNodes( Func<SchemaDefinition, bool> shouldSkip, string title, string onText, string offText, Func<ReadOnlyArray<SchemaDefinition>, Task> onAccept )
    {
        // Rows are sorted by display name rather than raw name, so the list order matches the
        // labels the rows show.
        var all = SchemaManager.Nodes.Values.Where( s => !shouldSkip(s) )
               .OrderBy( k => NodeRenderer.GetDisplayName(k.Name) )
               .Select( schema => new SearchableNodeTypeAndFieldWithToggle(schema.Name, null, onText, offText, false) ).ToArray();

        var modal = Modal( TextBlock( title ).SemiBold() );
        modal.Content( SearchableList( all ).S() );
        modal.Height( 85.vh() ).Width( 50.vw() );
        modal.SetFooterCommands( [
            Button( "Accept".t() ).SetIcon( UIcons.Check, "var(--tss-success-background-color)" ).OnClick( () =>
            {
                // Hiding is all Accept does, because the `OnHide` handler below reads the
                // selection and calls `onAccept`.
                modal.Hide();
            } )
        ] );

        modal.OnHide( a =>
        {
            // `onAccept` is awaited inside a detached task, so the hide handler returns without
            // waiting for the callback.
            Task.Run( async () =>
            {
                var selectedSchemaNames = all.Where( i => i.IsSelected ).Select( nt => SchemaManager.Nodes[nt.NodeType] )
                                             .ToArray();

                // If no row is checked, `onAccept` is not called at all.
                if ( selectedSchemaNames.Any() )
                    await onAccept( selectedSchemaNames );
            } ).FireAndForget();
        } );

        modal.Dark().LightDismiss().Show();
    }

    public static void ShowForNodeFields( Func<SchemaDefinition, FieldDefinition, bool> shouldSkip, string title, string onText, string offText, Func<ReadOnlyArray<(SchemaDefinition Node,FieldDefinition Field)>, Task> onAccept)
    {
        // Each field of each node becomes its own row. `OrderBy` is stable, so fields of one node
        // stay in definition order under that node's display name.
        var all = SchemaManager.Nodes.Values.SelectMany( s => s.Fields.Select( f => (s, f) ) )
                               .Where( s => !shouldSkip( s.s, s.f ) )
                               .OrderBy( s => NodeRenderer.GetDisplayName(s.s.Name) )
                               .Select( schema => new SearchableNodeTypeAndFieldWithToggle(schema.s.Name, schema.f.Name, onText, offText, false) )
                               .ToArray();
        
        var modal = Modal( TextBlock( title ).SemiBold() );
        modal.Content( SearchableList( all ).S() );
        modal.Height( 85.vh() ).Width( 50.vw() );
        modal.SetFooterCommands( [
            Button( "Accept".t() ).SetIcon( UIcons.Check, "var(--tss-success-background-color)" ).OnClick( () =>
            {
                modal.Hide();
            } )
        ] );

        modal.OnHide( a =>
        {
            Task.Run( async () =>
            {
                var nodesAndFields = all.Where( i => i.IsSelected ).Select( nt =>
                {
                    var n = SchemaManager.Nodes[nt.NodeType];
                    // `Single` needs exactly one field with this name on the node; a duplicate or
                    // absent name throws inside the task.
                    var f = n.Fields.Where( f => f.Name == nt.FieldName ).Single();
                    
                    return (n, f);
                } ).ToArray();

                if ( nodesAndFields.Any() )
                    await onAccept( nodesAndFields );
            } ).FireAndForget();
        } );

        modal.Dark().LightDismiss().Show();
    }

    public static void ShowForEdges( Func<SchemaDefinition, bool> shouldSkip, string title, string onText, string offText, Func<ReadOnlyArray<SchemaDefinition>, Task> onAccept )
    {
        // Edges are sorted by raw `Name`, unlike nodes, which are sorted by display name.
        var all = SchemaManager.Edges.Values.Where( s => !shouldSkip( s ) )
               .OrderBy( k => k.Name )
               .Select( schema => new SearchableNodeTypeAndFieldWithToggle(schema.Name, null, onText, offText, false) ).ToArray();

        var modal = Modal( TextBlock( title ).SemiBold() );
        modal.Content( SearchableList( all ).S() );
        modal.Height( 85.vh() ).Width( 50.vw() );
        modal.SetFooterCommands( [
            Button( "Accept".t() ).SetIcon( UIcons.Check, "var(--tss-success-background-color)" ).OnClick( () =>
            {
                modal.Hide();
            } )
        ] );

        modal.OnHide( a =>
        {
            Task.Run( async () =>
            {
                // For edge rows the row's `NodeType` holds the edge schema name, so it keys into
                // `SchemaManager.Edges`.
                var selectedSchemaNames = all.Where( i => i.IsSelected ).Select( nt => SchemaManager.Edges[nt.NodeType] )
                                             .ToArray();

                if ( selectedSchemaNames.Any() )
                    await onAccept( selectedSchemaNames );
            } ).FireAndForget();
        } );

        modal.Dark().LightDismiss().Show();
    }
}
