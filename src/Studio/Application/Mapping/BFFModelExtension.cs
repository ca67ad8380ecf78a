/*
 * Extension methods that convert backend-for-frontend transfer objects into the application's data
 * model, plus one reverse conversion from a wanted list into transfer items. Mappers call each
 * other for nested parts. Gallery models reuse the media-file and user mappers, details also reuse
 * the content-item mapper for description blocks, and analytics configuration reuses the
 * enabled-event mapper. No method keeps state, and each call builds new objects. Null handling
 * differs per method: some return null or defaults for missing parts while others read nested
 * objects directly, so check each one before passing partial responses.
 */
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.DataModel.BackendData.Notification;
using Studio.DataModel.Info;
using UnityEngine;

namespace Studio.Application.Mapping
{
    public static class BFFModelExtension
    {
        /// <summary>
        /// Sets only the field that matches the content type. HTML copies the text, a media file
        /// goes through the null-tolerant media-file mapper, and an external link copies the URL.
        /// Any other type leaves all three unset.
        /// </summary>
        public static ContentItem MapToDataModel(this ContentItemDTO dto)
        {
            ContentItem item = new ContentItem();

            // ContentType is nullable, and .Value throws InvalidOperationException when the DTO
            // carries no type, so every content item must arrive with one.
            item.ContentType = dto.ContentType.Value.ToContentItemType();

            switch (item.ContentType)
            {
                case ContentItemType.HTML: item.HTMLText = dto.HtmlText; break;
                case ContentItemType.MediaFile: item.MediaFile = dto.MediaFile.MapToDataModel(); break;
                case ContentItemType.ExternalLink: item.ExternalLinkUrl = dto.ExternalLinkUrl; break;
            }

            return item;
        }

        /// <summary>
        /// PublishDate is kept only for published models, so an unpublished model maps to null even
        /// if the DTO holds a date. A missing Creator stays null instead of failing.
        /// </summary>
        public static GalleryModel MapToDataModel(this GalleryModelDTO dto) =>
            new()
            {
                Category = dto.Category.ToStudioCategory(),
                ModelId = dto.ModelId,
                ModelName = dto.ModelName,
                Creator = dto.Creator?.MapToDataModel(),
                ViewCount = dto.ViewCount,
                DownloadCount = dto.DownloadCount,
                LikeCount = dto.LikeCount,
                CommentCount = dto.CommentCount,
                CreationDate = dto.CreationDate,
                PublishDate = dto.IsPublished ? dto.PublishDate : null,
                ModifiedDate = dto.ModifiedDate,
                MainImage = dto.MainImage.MapToDataModel(),
                MainThumbnail = dto.MainThumbnail.MapToDataModel(),
                IsDownloadable = dto.IsDownloadable,
                IsPartsListAvailable = dto.IsPartsListAvailable,
                IsForcedPrivate = dto.IsForcedPrivate,
                IsPublished = dto.IsPublished,
            };

        /// <summary>
        /// Follows the gallery model mapping and adds counts and lists. Here Creator, Images and
        /// DescriptionContents are read without null checks, so each must be present. IsModelLiked
        /// always starts false, whatever the response says.
        /// </summary>
        public static GalleryModelDetails MapToDataModel(this GalleryModelDetailsDTO dto) =>
            new()
            {
                Category = dto.Category.ToStudioCategory(),
                ModelId = dto.ModelId,
                ModelName = dto.ModelName,
                Creator = dto.Creator.MapToDataModel(),
                ViewCount = dto.ViewCount,
                DownloadCount = dto.DownloadCount,
                LikeCount = dto.LikeCount,
                CommentCount = dto.CommentCount,
                CreationDate = dto.CreationDate,
                PublishDate = dto.IsPublished ? dto.PublishDate : null,
                ModifiedDate = dto.ModifiedDate,
                MainImage = dto.MainImage.MapToDataModel(),
                MainThumbnail = dto.MainThumbnail.MapToDataModel(),
                IsDownloadable = dto.IsDownloadable,
                IsPartsListAvailable = dto.IsPartsListAvailable,
                IsForcedPrivate = dto.IsForcedPrivate,
                IsPublished = dto.IsPublished,
                IsModelLiked = false,
                PartCount = dto.PartCount,
                LotCount = dto.LotCount,
                ColorCount = dto.ColorCount,
                HasCustomParts = dto.HasCustomParts,
                Images = dto.Images.ConvertAll(MapToDataModel),
                DescriptionContents = dto.DescriptionContents.ConvertAll(MapToDataModel)
            };

        public static ImageFile MapToDataModel(this MediaFileDTO dto)
        {
            // A null DTO gives null, so callers can pass absent media straight through without
            // checking first.
            if (dto == null)
            {
                return null;
            }

            return new ImageFile
            {
                Name = dto.Name,
                Extension = dto.Extension,
                Width = dto.Width,
                Height = dto.Height,
                Size = dto.Size,
                Url = dto.Url,
            };
        }

        /// <summary>
        /// Both parts go through the null-tolerant media-file mapper, so a missing image or
        /// thumbnail becomes null. The wrapper DTO itself must not be null.
        /// </summary>
        public static ImageFileWithThumbnail MapToDataModel(this MediaFileWithThumbnailDTO dto) =>
            new()
            {
                Image = dto.MediaFile.MapToDataModel(),
                Thumbnail = dto.Thumbnail.MapToDataModel()
            };

        public static ModelUploadResult MapToDataModel(this UploadedModelDTO dto) =>
            new()
            {
                Id = dto.Id,
                EditModelURL = dto.EditModelUrl,
            };

        public static User MapToDataModel(this PriviNexUserDTO user) =>
            new()
            {
                UserId = user.UserId,
                Username = user.Username,
                AvatarUrl = user.AvatarUrl
            };

        /// <summary>
        /// Runs in the opposite direction from the other methods, turning the local wanted list
        /// into transfer items. Only the item type is converted, through ToBFFItemType; number,
        /// colour and quantity are copied as they are.
        /// </summary>
        public static List<WantedItemDTO> MapToBFFItemList(this WantedList wantedList) =>
            wantedList.Items.ConvertAll(i => new WantedItemDTO
            {
                ItemNumber = i.ItemNumber,
                ItemType = i.ItemType.ToBFFItemType(),
                ColorId = i.ColorId,
                Quantity = i.Quantity
            });

        public static MyPartsItem MapToDataModel(this MyPartsItemDTO myPart) =>
            new()
            {
                ItemNumber = myPart.ItemNumber,
                Quantity = myPart.Quantity,
                Color = myPart.Color
            };

        /// <summary>
        /// The client IP comes from the nested tracking configuration, so that section must be
        /// present. Each enabled event is mapped separately and the results are copied into an
        /// array.
        /// </summary>
        public static AnalyticsConfiguration MapToDataModel(this AnalyticsConfigurationResponseDTO dto) =>
            new()
            {
                IsEnabled = dto.IsEnabled,
                ClientIpAddress = dto.LegoCompliantTrackingConfiguration.ClientIpAddress,
                AnalyticsEventConfigurations = dto.EnabledEvents.ConvertAll(MapToDataModel).ToArray()
            };

        /// <summary>
        /// Every event here comes from the response's enabled-events list, so IsEnabled is fixed to
        /// true.
        /// </summary>
        public static AnalyticsEventConfiguration MapToDataModel(this EnabledAnalyticsEventDTO dto) =>
            new()
            {
                Name = dto.Name,
                IsEnabled = true
            };

        public static SnowplowTrackerConfiguration MapToDataModel(this SnowplowTrackerConfigurationDTO configuration) =>
            new()
            {
                ApplicationId = configuration.ApplicationId,
                ApplicationNamespace = configuration.ApplicationNamespace,
                UnconsentedTrackingCollectorEndpoint = configuration.UnconsentedTrackingCollectorEndpoint,
            };

        public static LEGOCompliantTrackingConfiguration MapToDataModel(this LEGOCompliantTrackingConfigurationDTO configuration) =>
            new()
            {
                AllowedCountriesEndpoint = configuration.AllowedCountriesEndpoint,
                ClientIpAddress = configuration.ClientIpAddress,
            };

        /// <summary>
        /// The currency is not part of the price DTO and is supplied by the caller. The four
        /// averages go to the constructor in this order: new sold, new available, used sold, used
        /// available.
        /// </summary>
        public static BrickPriceInfo MapToDataModel(this PriceGuideItemDTO priceGuide, string currency) =>
            new(currency, priceGuide.AveragePriceNewSold, priceGuide.AveragePriceNewAvailable,
                priceGuide.AveragePriceUsedSold, priceGuide.AveragePriceUsedAvailable);

        /// <summary>
        /// ToArray copies the ports, so the configuration owns its own array, separate from the
        /// DTO's collection.
        /// </summary>
        public static LoginConfiguration MapToDataModel(this LoginConfigurationResponseDTO dto) =>
            new()
            {
                SupportedRedirectPorts = dto.SupportedRedirectPorts.ToArray(),
            };

        public static LEGOSetInstructionFile MapToDataModel(this LEGOSetInstructionFileDTO file) =>
            new()
            {
                FileUrl = file.FileUrl,
                CoverUrl = file.CoverUrl
            };
        
        public static FeaturedItem MapToDataModel(this FeaturedItemDTO dto)
        {
            // Both switches throw NotSupportedException for any enum value they do not list, so a
            // new media type or display mode fails the whole mapping. For example, NPS maps to
            // NPS_FORM. MediaFile must be present because MediaType reads it directly. LabelText
            // is filled from Title, and width and height fall back to 0.
            var featuredItem = new FeaturedItem
            {
                Title = dto.Title,
                LabelText = dto.Title,
                MediaType = dto.MediaFile.MediaType switch
                {
                    MediaTypeDTO.IMAGE => FeaturedItemMediaType.IMAGE,
                    MediaTypeDTO.GIF => FeaturedItemMediaType.GIF,
                    _ => throw new NotSupportedException("Unsupported media type"),
                },
                MediaUrl = dto.MediaFile?.Url,
                LinkUrl = dto.Url?.Href,
                ButtonText = dto.Url?.Text,
                MediaWidth = dto.MediaFile?.Width ?? 0,
                MediaHeight = dto.MediaFile?.Height ?? 0,
                DisplayMode = dto.FeaturedItemDisplayMode switch
                {
                    FeaturedItemDisplayModeDTO.NPS => FeaturedItemDisplayMode.NPS_FORM,
                    FeaturedItemDisplayModeDTO.DESKTOP_ONLY => FeaturedItemDisplayMode.DESKTOP_ONLY,
                    FeaturedItemDisplayModeDTO.MOBILE_ONLY => FeaturedItemDisplayMode.MOBILE_ONLY,
                    FeaturedItemDisplayModeDTO.DESKTOP_AND_MOBILE => FeaturedItemDisplayMode.DESKTOP_AND_MOBILE,
                    _ => throw new NotSupportedException("Unsupported display mode"),
                },
            };

            return featuredItem;
        }

        /// <summary>
        /// Every nested part is optional. A missing image, button, toggle or link leaves its text
        /// or URL null, and both Enabled flags default to false when their part is absent.
        /// </summary>
        public static CriticalNotification MapToDataModel(this AppNotificationDTO dto) =>
            new()
            {
                Id = dto.Id,
                Title = dto.Title,
                Content = dto.Content,
                ImageUrl = dto.Image?.Url,
                ConfirmText = dto.ConfirmButton?.Text,
                EnableDismiss = dto.DismissToggle?.Enabled ?? false,
                DismissText = dto.DismissToggle?.Text,
                EnableUpdate = dto.UpdateButton?.Enabled ?? false,
                UpdateText = dto.UpdateButton?.Text,
                LinkTitle = dto.LearnMoreLink?.Text,
                LinkUrl = dto.LearnMoreLink?.Href,
            };

        /// <summary>
        /// Unlike its neighbours this is not an extension method, so it is called as
        /// BFFModelExtension.MapToDataModel(dto). Enum.Parse reads FeatureTag case-sensitively and
        /// throws on an unknown name. ActivationCooldown arrives in seconds, so 90 becomes a
        /// 1.5-minute TimeSpan. LastActivation starts at DateTime.MinValue, earlier than any real
        /// activation.
        /// </summary>
        public static FeedbackNotification MapToDataModel(FeedbackNotificationDTO dto) =>
            new()
            {
                Id = dto.Id,
                Title = dto.Title,
                FeatureTag = Enum.Parse<StudioFeatureTag>(dto.FeatureTag),
                MinUses = dto.MinUses,
                MaxAppearances = dto.MaxAppearances,
                ShowDelay = dto.ShowDelay,
                ActivationCooldown = TimeSpan.FromSeconds(dto.ActivationCooldown),
                Prompt = dto.Prompt,
                ConfirmText = dto.ConfirmText,
                DismissText = dto.DismissText,
                ConfirmationTitle = dto.ConfirmationTitle,
                ConfirmationText = dto.ConfirmationText,
                ConfirmationImageUrl = dto.ConfirmationImage?.Url,
                LastActivation = DateTime.MinValue,
            };
    }
}
