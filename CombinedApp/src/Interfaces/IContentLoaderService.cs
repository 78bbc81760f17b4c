/*
 * Navigates the content view to the given package row node.
 */
using CombinedApp.Models;

namespace CombinedApp.Interfaces;

public interface IContentLoaderService
{
    Task NavigateToNode( PackageRow node );
}
