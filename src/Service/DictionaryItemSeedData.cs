/*
 * Provides seed data for dictionary items; HasData yields no rows.
 */
namespace RenneVik.Dictionary.Service;

public class DictionaryItemSeedData : IEntitySeedData<DictionaryItem>
{
    public IEnumerable<DictionaryItem> HasData() => [];
}
