/*
 * Provides seed data for dictionary categories; HasData yields no rows.
 */
namespace RenneVik.Dictionary.Service;

public class DictionaryCategorySeedData : IEntitySeedData<DictionaryCategory>
{
    public IEnumerable<DictionaryCategory> HasData() => [];
}
