// Stand-in for the H5 toolchain's runtime glue: the page's JS helper used by stubs/H5 (globalThis.H5Interop).
(function () {
    const W = Symbol("h5wrapper");
    const S = Symbol("h5state");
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

    // The runtime cannot hand a JS function to C# as a plain value, so functions travel boxed
    // (one box per function) and are unboxed wherever a value comes back from C#.
    const FN = Symbol("h5fn");
    const boxes = new WeakMap();
    const box = v => {
        if (typeof v === "function") { let b = boxes.get(v); if (!b) { b = { [FN]: v }; boxes.set(v, b); } return b; }
        if (Array.isArray(v) && v.some(x => typeof x === "function")) return v.map(box);
        return v;
    };
    // For C# data-class targets arrays travel boxed too, so extra properties (e.g. of regex matches) survive.
    const boxAll = v => {
        if (Array.isArray(v)) { let b = boxes.get(v); if (!b) { b = { [FN]: v }; boxes.set(v, b); } return b; }
        return box(v);
    };
    const isBox = x => x !== null && typeof x === "object" && Object.prototype.hasOwnProperty.call(x, FN);
    // Live JS arrays pass through as they are; only an array holding boxes is copied.
    const un = v => isBox(v) ? v[FN] : (Array.isArray(v) && v.some(isBox) ? v.map(x => isBox(x) ? x[FN] : x) : v);
    const unArgs = a => a ? Array.prototype.map.call(a, un) : [];

    globalThis.H5Interop = {
        global: () => globalThis,
        id: v => un(v),
        write: (code, args) => box(compile(code)(unArgs(args))),
        get: (o, k) => box(un(o)[k]),
        writeO: (code, args) => boxAll(compile(code)(unArgs(args))),
        getO: (o, k) => boxAll(un(o)[k]),
        callO: (o, k, args) => { o = un(o); return boxAll(o[k].apply(o, unArgs(args))); },
        invokeO: (f, self, args) => boxAll(un(f).apply(un(self), unArgs(args))),
        set: (o, k, v) => { un(o)[k] = un(v); },
        del: (o, k) => { delete un(o)[k]; },
        has: (o, k) => { o = un(o); return isObj(o) && (k in o); },
        call: (o, k, args) => { o = un(o); return box(o[k].apply(o, unArgs(args))); },
        invoke: (f, self, args) => box(un(f).apply(un(self), unArgs(args))),
        construct: (ctor, args) => new (typeof ctor === "string" ? path(ctor) : un(ctor))(...unArgs(args)),
        path: path,
        typeOf: v => typeof un(v),
        isUndefined: v => v === undefined,
        isNullish: v => v === undefined || v === null,
        isArray: v => Array.isArray(un(v)),
        isDate: v => un(v) instanceof Date,
        eq: (a, b) => un(a) === un(b),
        // Names of the constructors up the prototype chain, most specific first.
        kinds: v => {
            v = un(v);
            const r = [];
            let p = isObj(v) ? Object.getPrototypeOf(v) : null;
            while (p) { const c = p.constructor; if (c && c.name) r.push(c.name); p = Object.getPrototypeOf(p); }
            return r.join(",");
        },
        getWrapper: o => Object.prototype.hasOwnProperty.call(o, W) ? o[W] : null,
        // The cached wrapper (a C# reference) if there is a live one, else the constructor names.
        wrapperOrKinds: o => (Object.prototype.hasOwnProperty.call(o, W) && o[W] != null) ? o[W] : H5Interop.kinds(o),
        setWrapper: (o, w) => { try { Object.defineProperty(o, W, { value: w, configurable: true, writable: true }); } catch (e) { } },
        getState: o => Object.prototype.hasOwnProperty.call(o, S) ? o[S] : null,
        setState: (o, st) => { try { Object.defineProperty(o, S, { value: st, configurable: true, writable: true }); } catch (e) { } },
        obj: (names, values) => { const o = {}; for (let i = 0; i < names.length; i++) o[names[i]] = un(values[i]); return o; },
        keys: o => { o = un(o); return isObj(o) ? Object.keys(o) : []; },
        // A JS function that calls one C# bridge with an object holding the arguments and this.
        fn: cb => function () { return un(cb({ args: Array.prototype.slice.call(arguments), self: this })); },
        fail: fail,
    };
})();
