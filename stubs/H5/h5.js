// Stand-in for the H5 toolchain's runtime glue: the page's JS helper used by stubs/H5 (globalThis.H5Interop).
(function () {
    const W = Symbol("h5wrapper");
    const cache = new Map();
    const isObj = v => v !== null && (typeof v === "object" || typeof v === "function");
    const fail = e => { throw e; };

    function compile(code) {
        let f = cache.get(code);
        if (f) return f;
        const body = code.replace(/\{(\d+)\}/g, "__a[$1]");
        const expr = body.trim().replace(/;+\s*$/, "");
        try {
            f = new Function("__a", "return (\n" + expr + "\n);");
        } catch (e) {
            if (body === code) {
                // Declarations without arguments run in global scope, so later snippets see them.
                f = () => (0, eval)(code);
            } else {
                f = new Function("__a", body);
            }
        }
        cache.set(code, f);
        return f;
    }

    function path(p) {
        let o = globalThis;
        for (const k of p.split(".")) { if (o == null) return undefined; o = o[k]; }
        return o;
    }

    globalThis.H5Interop = {
        global: () => globalThis,
        id: v => v,
        write: (code, args) => compile(code)(args || []),
        get: (o, k) => o[k],
        set: (o, k, v) => { o[k] = v; },
        del: (o, k) => { delete o[k]; },
        has: (o, k) => isObj(o) && (k in o),
        call: (o, k, args) => o[k].apply(o, args || []),
        invoke: (f, self, args) => f.apply(self, args || []),
        construct: (ctor, args) => new (typeof ctor === "string" ? path(ctor) : ctor)(...(args || [])),
        path: path,
        typeOf: v => typeof v,
        isUndefined: v => v === undefined,
        isNullish: v => v === undefined || v === null,
        isArray: v => Array.isArray(v),
        isDate: v => v instanceof Date,
        eq: (a, b) => a === b,
        // Names of the constructors up the prototype chain, most specific first.
        kinds: v => {
            const r = [];
            let p = isObj(v) ? Object.getPrototypeOf(v) : null;
            while (p) { const c = p.constructor; if (c && c.name) r.push(c.name); p = Object.getPrototypeOf(p); }
            return r.join(",");
        },
        getWrapper: o => Object.prototype.hasOwnProperty.call(o, W) ? o[W] : null,
        setWrapper: (o, w) => { try { Object.defineProperty(o, W, { value: w, configurable: true, writable: true }); } catch (e) { } },
        obj: (names, values) => { const o = {}; for (let i = 0; i < names.length; i++) o[names[i]] = values[i]; return o; },
        keys: o => isObj(o) ? Object.keys(o) : [],
        // A JS function that calls one C# bridge with an object holding the arguments and this.
        fn: cb => function () { return cb({ args: Array.prototype.slice.call(arguments), self: this }); },
        fail: fail,
    };
})();
