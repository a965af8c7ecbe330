/*
 * Represents one instruction step with optional text, an optional image and a sequence number, and
 * keeps a back-reference so edits to Text or Image set the owning instruction's Updated flag. The
 * image is kept as raw bytes for serialization and decoded into a cached BitmapImage on first
 * read; UpdateImageAsync is the public way to replace it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Ceras;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Instructions;
using Privivia.ObdeRex.Domain.Properties;

namespace Privivia.ObdeRex.Domain.Entities.Instructions
{
    [Serializable]
    public class InstructionComponent : INotifyPropertyChanged, IDisposable
    {
        #region Fields

        /// <summary>
        /// Not serialized; after deserialization it is rebuilt from ImageData on the first Image
        /// read.
        /// </summary>
        [NonSerialized]
        private BitmapImage _image;
        private string _text;

        #endregion

        #region Properties

        public int Id { get; set; }

        public IInstruction Instruction { get; set; }

        public int Sequence { get; set; }

        public string ImageName { get; set; }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (_text == value)
                    return;

                _text = value;
                if (Instruction != null)
                    Instruction.Updated = true;

                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// Private but included for Ceras, so the encoded image bytes survive serialization while
        /// the BitmapImage does not.
        /// </summary>
        [IncludeAttribute] // Ceras
        private byte[] ImageData { get; set; }

        [Exclude] // Ceras
        public BitmapImage Image 
        {
            get 
            {
                // Decodes once and caches the result; null or zero-length ImageData leaves Image
                // null.
                if (_image == null && ImageData != null && ImageData.Length > 0)
                    _image = DomainHelper.LoadBitmapImage(ImageData, true);
                return _image;
            }
            private set 
            {
                if (_image == value)
                    return;

                _image = value;
                if (Instruction != null)
                    Instruction.Updated = true;

                NotifyOnPropertyChanged();
            }
        }

        public bool IsEmpty
        {
            get 
            {
                // Empty means no image and text that is null or trims to nothing, so three
                // spaces and no image count as empty.
                if (_text == null)
                    return Image == null && _text == null;

                return Image == null && _text.Trim().IsNullOrEmpty();
            }
        }

        #endregion

        #region Constructors

        public InstructionComponent() { }

        public InstructionComponent(IInstruction instruction)
        {
            Instruction = instruction;
            Sequence = 1;
            ImageName = DateTime.Now.Ticks.ToString();
            // Set on the field, so construction raises no PropertyChanged and flags nothing.
            _text = string.Empty;
        }         

        #endregion

        /// <summary>
        /// Establish change notification.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raise property change event
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose() 
        {
            // Only detaches the component from its instruction; the image data and event
            // subscribers are kept.
            Instruction = null;
        }

        public async Task UpdateImageAsync(BitmapImage newImage) 
        {
            await Task.Run(() =>
            {
                // A null image clears the bytes to an empty array, and Image is set to null after
                // the await.
                if (newImage == null)
                {
                    ImageData = Array.Empty<byte>();
                    return;
                }

                var s = newImage.StreamSource;

                if (s == null)
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(newImage));
                    using var ms = new MemoryStream();
                    encoder.Save(ms);
                    ImageData = ms.ToArray();
                    return;
                }

                // Rewinds before reading so the whole stream is captured; a zero-length
                // stream returns without touching ImageData.
                s.Seek(0, SeekOrigin.Begin);
                if (s.Length <= 0)
                    return;

                // Disposing the reader also closes the image's StreamSource.
                using var br = new BinaryReader(s);
                ImageData = br.ReadBytes((int) s.Length);
            });

            // Assigned on the awaiting context after the background read finishes; it raises
            // PropertyChanged and flags the instruction when the image differs.
            if (newImage == null && Instruction != null)
                Instruction.Updated = true;
            Image = newImage;
        }

        public InstructionComponent Copy(IInstruction instruction)
        {
            // Text is set after Instruction in the initializer, so non-null text marks the target
            // instruction Updated; Id is not copied.
            var copy = new InstructionComponent
            {
                Instruction = instruction,
                Sequence = Sequence,
                ImageName = ImageName,
                Text = Text
            };

            // Copies the bytes into a new array so the two components never share image data; the
            // copy's Image is decoded lazily from them.
            if (ImageData != null && ImageData.Length > 0)
            {
                copy.ImageData = new byte[ImageData.Length];
                Array.Copy(ImageData, copy.ImageData, ImageData.Length);
            }

            return copy;
        }
    }
}
