/*
 * Runs JSON requests against public methods of a wrapped object through reflection and answers in
 * JSON. exec reads the method name from func and checks it with funcExists, then callFunc builds
 * the arguments and invokes the method; the request's msgId is echoed in both success and error
 * replies.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace pdfMachineMerge
{
    public class JSONMarshler
    {
        private object serverOb;
        public JSONMarshler(object ob)
        {
            this.serverOb = ob;
        }

        public bool funcExists(string name)
        {
            return serverOb.GetType().GetMethod(name) != null;
        }

        public string exec(string json)
        {
            dynamic msg = JsonConvert.DeserializeObject(json);
            string func = "";

            try
            {
                func = (string)msg.func;
                if (funcExists(func) == false) throw new Exception("unknown method: " + func);

                object retMessage = callFunc(func, msg);

                object ob = new
                {
                    msgId = msg.msgId,
                    payload = retMessage
                };

                return JsonConvert.SerializeObject(ob);
            }
            catch(Exception ex)
            {
                log4net.LogManager.GetLogger("JSONMarshler").Error("exec " + func + " : " + ex.ToString());

                object ob = new
                {
                    msgId = msg.msgId,
                    exception = ex.GetBaseException().Message
                };

                return JsonConvert.SerializeObject(ob);
            }
        }

        public object callFunc(string funcName, dynamic cmd)
        {
            Type obType = serverOb.GetType();

            MethodInfo methodInfo = obType.GetMethod((string)cmd.func);
            string payload = (string)cmd.payload;
            var nargs = methodInfo.GetParameters();
            List<object> inputParms = new List<object>();
            JToken rootNode = null;
            // Each parameter is matched by name in cmd.parms; if the name is absent, the whole
            // payload string is deserialized to that parameter's type, or null is passed when
            // there is no payload.
            foreach (var param in nargs)
            {
                if (!cmd.parms.TryGetValue(param.Name, out rootNode))
                {
                    if (payload != null)
                    {
                        object parm = JsonConvert.DeserializeObject(payload, param.ParameterType);
                        inputParms.Add(parm);
                        continue;
                    }
                    else
                    {
                        inputParms.Add(null);
                        continue;
                    }
                }

                // Found values are converted with JToken casts for string, int, long and bool;
                // e.g. parms {"id": 5} with a parameter int id yields 5.
                if (param.ParameterType == typeof(string)) inputParms.Add((string)rootNode);
                if (param.ParameterType == typeof(int)) inputParms.Add((int)rootNode);
                if (param.ParameterType == typeof(long)) inputParms.Add((long)rootNode);
                if (param.ParameterType == typeof(bool)) inputParms.Add((bool)rootNode);
            }

            return methodInfo.Invoke(serverOb, inputParms.ToArray());
        }

    }
}
