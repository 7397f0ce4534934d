/*
 * Turns one label item into client-side barcode drawing: it resolves the item's value once, picks
 * a JsBarcode format from the item's Symbology code, and appends to body one script element for
 * each element id in keys. Each script calls JsBarcode with an id selector, the encoded value and
 * fixed options of bar width 1 and height 30, with displayValue taken from the item's ShowLabel.
 * Nothing is returned; the only effect is the scripts added to body, in the order of keys.
 */
using FenneNix;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using RazorEngine;
using RazorEngine.Templating;
using System;
using System.CodeDom;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Web;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        /// <summary>
        /// The item is dynamic, so Symbology and ShowLabel are resolved at run time, and a missing
        /// member only fails when it is read. An empty keys list adds no scripts in any case.
        /// Symbology values other than "1" to "16" match no case and also add nothing.
        /// </summary>
        private void BuilBarcodeForNotDetail(TemplateProcessorModel model, LabelEditModel labelModel, XElement body,dynamic item,List<string> keys){

            
            // The value is computed once and shared by every key. JavaScriptStringEncode escapes
            // quotes and backslashes, so a value such as It's becomes It\'s and stays inside the
            // single-quoted JavaScript literal built below.
            string b = HttpUtility.JavaScriptStringEncode(GetValueProperty(labelModel, item, model, null, null));

            // Symbology is compared against the string constants "1" to "16", so the dynamic value
            // has to be a string holding one of those codes to select a format.
            var t=item.Symbology;
            switch(t){
                // Worked example: with key "bc1", value "12345", Symbology "1" and ShowLabel true,
                // this emits JsBarcode('#bc1', '12345', {format: 'CODE128' ,width: 1, height: 30,
                // displayValue: true});
                case "1"://バーコードの種別がCODE128の場合
                    foreach(var key in keys){
                        // The key is concatenated after '#' as it stands, so it has to be a valid
                        // element id for the selector to find the target element.
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'CODE128' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()+"});"));
                    }
                    // Each case ends after its own loop, so exactly one format is applied to all
                    // keys of this item.
                    break;
                // From here on every case repeats the same script shape as CODE128 and differs
                // only in the format name passed to JsBarcode.
                case "2"://バーコードの種別がCODE39の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'CODE39' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                // EAN13 and the EAN and UPC formats below are handed the value unchanged; no check
                // digit or length is worked out here, so the value is rendered exactly as
                // GetValueProperty returned it.
                case "3"://バーコードの種別がEAN13の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'EAN13' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "4":////バーコードの種別がEAN8の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'EAN8' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                // EAN5 and EAN2 are short add-on formats; as with every other case, only the
                // format string changes here.
                case "5"://バーコードの種別がEAN5の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'EAN5' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "6":////バーコードの種別がEAN2の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'EAN2' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "7"://バーコードの種別がUPCの場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'UPC' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                // ITF and ITF14 receive the same fixed width and height as every other case, since
                // no per-format sizing is applied.
                case "8"://バーコードの種別がITFの場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'ITF' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "9"://バーコードの種別がITF14の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'ITF14' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                // The MSI family, MSI, MSI10, MSI11, MSI1010 and MSI1110, takes codes 10 through
                // 14, each mapped to its own JsBarcode format name.
                case "10"://バーコードの種別がMSIの場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'MSI' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "11"://バーコードの種別がMSI10の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'MSI10' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "12"://バーコードの種別がMSI11の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'MSI11' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "13"://バーコードの種別がMSI1010の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'MSI1010' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "14"://バーコードの種別がMSI1110の場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'MSI1110' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                // The pharmacode and codabar format names are written in lower case, exactly as
                // they are passed to JsBarcode.
                case "15"://バーコードの種別がpharmacodeの場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'pharmacode' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    break;
                case "16"://バーコードの種別がcodabarの場合
                    foreach(var key in keys){
                        body.Add(new XElement("script",
                        new XAttribute("type","text/javascript"),
                        "JsBarcode('#"+key+"', '"+b
                        +"', {format: 'codabar' ,width: 1, height: 30, displayValue: "
                        +item.ShowLabel.ToString().ToLower()
                        +"});"));
                    }
                    // Codabar is the last code handled; the switch has no default branch, so an
                    // unknown Symbology leaves body unchanged.
                    break;
              }

        }
    }
}
