/*
 * Zenject placeholder factory that creates Bucket instances through dependency injection.
 */
using Zenject;

public class Bucket_Factory : PlaceholderFactory<Bucket>
{
}
