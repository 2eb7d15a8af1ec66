-- The game's Lua entry: every global that the C# side looks up. Each prints what it was given.
function AddLuaScript() print("AddLuaScript") end
function LuaCollect() print("LuaCollect") return function() collectgarbage("collect") end end
function CTSAccountLogin(...) print("CTSAccountLogin", ...) end
function CallLuaShowPanel(...) print("CallLuaShowPanel", ...) end
function CallLuaShowTip(...) print("CallLuaShowTip", ...) end
function SendCoin(...) print("SendCoin", ...) end
function ToGetAwardItems(...) print("ToGetAwardItems", ...) end
function CallYuedu(...) print("CallYuedu", ...) end
function CallBackSpineEnd(...) print("CallBackSpineEnd", ...) end
function CallBackSpineEvent(...) print("CallBackSpineEvent", ...) end
function CallLuaManager(...) print("CallLuaManager", ...) end
function CallSDKResultRetrun(...) print("CallSDKResultRetrun", ...) end
