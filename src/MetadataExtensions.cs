/*
 * Reads a People API field's primary flag, treating null metadata or a null flag as false.
 */
using Google.Apis.PeopleService.v1.Data;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public static class MetadataExtensions
    {
        public static bool IsPrimary(this FieldMetadata metadata)
            => metadata?.Primary ?? false;

    }
}
