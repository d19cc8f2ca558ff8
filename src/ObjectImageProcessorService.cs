/*
 * The service entry point for the object-based algorithm. Configure, ProcessImage and DetectFace
 * each build a new ObjectImageProcessing and hand it to ImageProcessor, for configuration, a full
 * processing pass or a detection-only pass. ResetSettings writes crop defaults into
 * Properties.Settings.Default.
 */
using System.Drawing;
using Mars.Common.Processing;

namespace ImageProcessorModule
{
    public class ObjectImageProcessorService : ImageProcessorServiceBase, IImageProcessorService
    {
        const string AlgorithmName = "ObjectImageProcessing";

        public string Name
        {
            get { return AlgorithmName; }
        }

        public void ResetSettings()
        {
            // The defaults are a 1:1 crop ratio, offsets of 50 on both axes and a zoom of 80. This
            // method does not call Save.
            Properties.Settings.Default.WidthRatio = 1;
            Properties.Settings.Default.HeightRatio = 1;
            Properties.Settings.Default.HorizontalOffsetV2 = 50;
            Properties.Settings.Default.VerticalOffsetV2 = 50;
            Properties.Settings.Default.ZoomV2 = 80;
        }

        /// <summary>
        /// Opens image processing settings configuration form.
        /// </summary>
        public void Configure()
        {
            ImageProcessor.Configure(CreateAlgorithm());
        }

        public ImageProcessorResult ProcessImage(Bitmap image, string sourceFile, ImageProcessorMode mode, bool isLockedMode)
        {
            // LoadTags reads from the input bitmap before processing, and the result goes through
            // RestoreTags. These two base-class steps bracket the single InstantProcessImage call.
            LoadTags(image);
            var result = ImageProcessor.InstantProcessImage(image, sourceFile, mode, CreateAlgorithm(), isLockedMode);
            return RestoreTags(result);
        }

        public FaceDetectionResult DetectFace(Bitmap image)
        {
            var result = new FaceDetectionResult();

            // The processor is disposed at the end of the using block, so every value needed is
            // copied into the result inside it.
            using (var processor = new ImageProcessor(image, CreateAlgorithm()))
            {
                // When NotFound is true the state is NotFound; otherwise it is Found.
                result.State = processor.NotFound ? FaceDetectionState.NotFound : FaceDetectionState.Found;
                result.NotFit = processor.NotFit;
                result.Crop = processor.CropRectangle;
                result.Face = processor.FaceRectangle;
            }

            return result;
        }

        private static ObjectImageProcessing CreateAlgorithm()
        {
            // ObjectImageProcessing has no fields, so a new instance per call costs nothing in
            // shared state.
            return new ObjectImageProcessing();
        }

        public override string ToString()
        {
            return Properties.Resources.ObjectImageProcessing_Description;
        }
    }
}
