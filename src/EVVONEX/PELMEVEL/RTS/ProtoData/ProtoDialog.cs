/*
 * Describes a dialog as a tree of UI elements read from binary proto data. The dialog holds
 * top-level ProtoDialogObject entries, and each entry holds layout values, optional text or image
 * settings, button actions and its own nested children. Each object's Save and Load must write and
 * read the same fields in the same order. The object's type is stored first and decides which
 * optional blocks follow. GetAllAssetNames walks the same tree to gather every image and font name
 * the dialog refers to.
 */
using EVVONEX.Core;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    [ProtoDataCategoryName("dialogs")]
    public class ProtoDialog : ProtoBase
    {
        /// <summary>
        /// Top-level elements of the dialog; each may hold its own nested children, so the whole
        /// layout is a tree rooted here.
        /// </summary>
        public List<ProtoDialogObject> children = new List<ProtoDialogObject>();

        public ProtoDialog() { }

        public override void Load(BinaryReader reader)
        {
            // The base record comes first in the stream, so it must be read before the child list
            // or every later field would be misaligned.
            base.Load(reader);
            children = reader.ReadList(children);
        }

        /// <summary>
        /// Fills the caller's collection by delegating to each top-level element, which recurses
        /// into its own children. It returns that same collection so calls can be chained. The
        /// duplicate checks happen in the element method.
        /// </summary>
        public ICollection<string> GetAllAssetNames(ICollection<string> list)
        {
            for (int i = 0; i < children.Count; i++)
            {
                children[i].GetAllAssetNames(list);
            }
            return list;
        }

        /// <summary>
        /// One action attached to a dialog element: Type selects the kind, and DialogName, TypeData
        /// and ExtraData carry its data.
        /// </summary>
        public class ProtoButtonAction : IStreamSerializable
        {
            /// <summary>
            /// Stored as its integer value, so Exit is 0, Push 1, GoTo 2 and None 3. Reordering or
            /// inserting members changes what already saved data means.
            /// </summary>
            public enum ProtoButtonActionType
            {
                Exit,
                Push,
                GoTo,
                None
            }

            public ProtoButtonActionType Type = ProtoButtonActionType.None;
            public string DialogName = string.Empty;
            public string TypeData = string.Empty;
            public string ExtraData = string.Empty;

            public void Save(BinaryWriter writer)
            {
                // ExtraData is written before TypeData, unlike the field order. Load reads them in
                // that same order, so the two methods must be changed together.
                writer.Write7BitEncodedInt32((int)Type);
                writer.Write(DialogName);
                writer.Write(ExtraData);
                writer.Write(TypeData);
            }

            public void Load(BinaryReader reader)
            {
                Type = (ProtoButtonActionType)reader.Read7BitEncodedInt32();
                DialogName = reader.ReadString();
                ExtraData = reader.ReadString();
                TypeData = reader.ReadString();
            }
        }

        /// <summary>
        /// One UI element with its layout, optional text or image settings, button data and nested
        /// children.
        /// </summary>
        public class ProtoDialogObject : IStreamSerializable
        {
            /// <summary>
            /// Written as an integer at the start of Save, so member order is part of the stored
            /// format. RawImage and Panel carry neither the text block nor the image block.
            /// </summary>
            public enum ProtoDialogObjectType
            {
                RawImage,
                Image,
                Text,
                Panel
            }

            /// <summary>
            /// Defaults to Panel, so a new object writes neither the text block nor the image block
            /// unless its type is changed.
            /// </summary>
            public ProtoDialogObjectType type = ProtoDialogObjectType.Panel;

            public string transformName = string.Empty;

            public bool rectMask = false;
            public FVector2 anchoredPosition = FVector2.Zero;
            public FVector2 anchorMax = FVector2.One;
            public FVector2 anchorMin = FVector2.Zero;
            public FVector2 offsetMax = FVector2.Zero;
            public FVector2 offsetMin = FVector2.Zero;
            public FVector2 pivot = FVector2.OneHalf;
            public FVector3 eulerAngles = FVector3.Zero;
            public FVector3 localScale = FVector3.One;
            public FixedPointNumber height = FixedPointNumber.Zero;
            public FixedPointNumber width = FixedPointNumber.Zero;

            //--- TEXT ---//
            public LocalizedString textString = LocalizedString.Uninitialized;
            public string textKey = string.Empty;

            public string fontAsset = string.Empty;
            public BFColor textColor = BFColor.white;
            public int fontSize = 20;
            public bool fontAutoSize = false;
            public int fontSizeMin = 20;
            public int fontSizeMax = 200;
            public int fontAlignment = 0;
            public bool wordWrap = false;
            public int fontStyle = 0;
            public bool textGradient = false;
            public BFColor textGradientTL = BFColor.white;
            public BFColor textGradientTR = BFColor.white;
            public BFColor textGradientBL = BFColor.white;
            public BFColor textGradientBR = BFColor.white;

            //--- IMAGE ---//
            public string imageName = string.Empty;
            public BFColor imageColor = BFColor.white;
            public int imageType = 0;

            //--- BUTTON ---//
            public List<ProtoButtonAction> actions = new List<ProtoButtonAction>();
            public string buttonSound = string.Empty;

            /// <summary>
            /// Nested elements; Save and Load handle them last, after the actions, recursing
            /// through the same methods.
            /// </summary>
            public List<ProtoDialogObject> children = new List<ProtoDialogObject>();

            /// <summary>
            /// Adds imageName and fontAsset when they are non-empty and not already present, then
            /// recurses into the children with the same collection, so a name shared by several
            /// elements appears once. Both names are checked whatever the type is. Example: a Panel
            /// holding a Text child with font A and an Image child with image B yields A and B.
            /// </summary>
            public ICollection<string> GetAllAssetNames(ICollection<string> list)
            {
                if (!imageName.IsNullOrEmpty())
                    if (!list.Contains(imageName))
                        list.Add(imageName);

                if (!fontAsset.IsNullOrEmpty())
                    if (!list.Contains(fontAsset))
                        list.Add(fontAsset);

                for (int i = 0; i < children.Count; i++)
                {
                    children[i].GetAllAssetNames(list);
                }
                return list;
            }

            public void Save(BinaryWriter writer)
            {
                // The type goes first because Load needs it before anything else to know which
                // optional blocks follow.
                writer.Write7BitEncodedInt32((int)type);
                writer.Write(transformName);
                // rectMask is stored as the text from bool.ToString and turned back with
                // bool.Parse. fontAutoSize and wordWrap use the binary bool form instead, so these
                // encodings must stay paired with Load.
                writer.Write(rectMask.ToString());
                writer.Write(anchoredPosition);
                writer.Write(anchorMax);
                writer.Write(anchorMin);
                writer.Write(offsetMax);
                writer.Write(offsetMin);
                writer.Write(pivot);
                writer.Write(eulerAngles);
                writer.Write(localScale);
                writer.Write(height);
                writer.Write(width);
                // The text block is written only for Text elements; for other types these fields
                // are not stored at all.
                if (type == ProtoDialogObjectType.Text)
                {
                    // The localized string is stored through its string conversion and rebuilt by
                    // the matching cast in Load.
                    writer.Write((string)textString);
                    writer.Write(textKey);
                    writer.Write(fontAsset);
                    writer.Write(textColor);
                    writer.Write7BitEncodedInt32(fontSize);
                    writer.Write(fontAutoSize);
                    writer.Write7BitEncodedInt32(fontSizeMin);
                    writer.Write7BitEncodedInt32(fontSizeMax);
                    writer.Write7BitEncodedInt32(fontAlignment);
                    writer.Write(wordWrap);
                    writer.Write7BitEncodedInt32(fontStyle);
                    writer.Write(textGradient.ToString());
                    writer.Write(textGradientTL);
                    writer.Write(textGradientTR);
                    writer.Write(textGradientBL);
                    writer.Write(textGradientBR);
                }
                // Only Image elements write image data; a RawImage writes none.
                if (type == ProtoDialogObjectType.Image)
                {
                    writer.Write(imageName);
                    writer.Write(imageColor);
                    writer.Write7BitEncodedInt32(imageType);
                }
                // Button sound, actions and children are written for every type, after any
                // optional block.
                writer.Write(buttonSound);
                writer.WriteList<ProtoButtonAction>(actions);
                writer.WriteList<ProtoDialogObject>(children);
            }

            public void Load(BinaryReader reader)
            {
                // Reads in exactly Save's order. Fields in a block skipped for this type keep the
                // values the object already had, which are the field defaults on a new object.
                type = (ProtoDialogObjectType)reader.Read7BitEncodedInt32();
                transformName = reader.ReadString();
                // bool.Parse throws if the stored text is not a boolean string, so this string
                // form must match what Save wrote.
                rectMask = bool.Parse(reader.ReadString());
                anchoredPosition = reader.Read(default(FVector2));
                anchorMax = reader.Read(default(FVector2));
                anchorMin = reader.Read(default(FVector2));
                offsetMax = reader.Read(default(FVector2));
                offsetMin = reader.Read(default(FVector2));
                pivot = reader.Read(default(FVector2));
                eulerAngles = reader.Read(default(FVector3));
                localScale = reader.Read(default(FVector3));
                height = reader.Read(default(FixedPointNumber));
                width = reader.Read(default(FixedPointNumber));
                if (type == ProtoDialogObjectType.Text)
                {
                    textString = (LocalizedString)reader.ReadString();
                    textKey = reader.ReadString();
                    fontAsset = reader.ReadString();
                    textColor = reader.Read(default(BFColor));
                    fontSize = reader.Read7BitEncodedInt32();
                    fontAutoSize = reader.ReadBoolean();
                    fontSizeMin = reader.Read7BitEncodedInt32();
                    fontSizeMax = reader.Read7BitEncodedInt32();
                    fontAlignment = reader.Read7BitEncodedInt32();
                    wordWrap = reader.ReadBoolean();
                    fontStyle = reader.Read7BitEncodedInt32();
                    textGradient = bool.Parse(reader.ReadString());
                    textGradientTL = reader.Read(default(BFColor));
                    textGradientTR = reader.Read(default(BFColor));
                    textGradientBL = reader.Read(default(BFColor));
                    textGradientBR = reader.Read(default(BFColor));
                }
                if (type == ProtoDialogObjectType.Image)
                {
                    imageName = reader.ReadString();
                    imageColor = reader.Read(default(BFColor));
                    imageType = reader.Read7BitEncodedInt32();
                }
                buttonSound = reader.ReadString();
                // Actions are read before children, matching Save.
                this.actions = reader.ReadList<ProtoButtonAction>(this.actions);
                children = reader.ReadList<ProtoDialogObject>(children);
            }
        }

        public enum AnchorPresets
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottonCenter,
            BottomRight,
            BottomStretch,
            VertStretchLeft,
            VertStretchRight,
            VertStretchCenter,
            HorStretchTop,
            HorStretchMiddle,
            HorStretchBottom,
            StretchAll
        }

        public enum PivotPresets
        {
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight
        }
    }

    /// <summary>
    /// Because this attribute class carries ConditionalAttribute, uses of it are only kept in
    /// compiled metadata when UNITY_EDITOR or BF_PROTO_RAWDATA_SERIALIZATION is defined where it is
    /// applied.
    /// </summary>
    [Conditional("UNITY_EDITOR"), Conditional("BF_PROTO_RAWDATA_SERIALIZATION")]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ProtoDialogReferenceAttribute : ProtoDataReferenceAttribute
    {
    }
}
