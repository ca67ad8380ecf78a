/*
 * Zenject placeholder factory through which the container creates UploadToMyModelsDialog
 * instances.
 */
using Zenject; 


public class UploadToMyModelsDialog_Factory : PlaceholderFactory<UploadToMyModelsDialog> { }
